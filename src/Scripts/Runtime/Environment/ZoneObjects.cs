/*
 * Holds the objects that ZoneObjectListener switches on and off; the editor check expects them to
 * be stored inactive, because they are activated only when the zone is entered.
 */
using System;
using System.Linq;
using UnityEngine;

using Object = UnityEngine.Object;

[ValidateComponent(typeof(Zone))]
public class ZoneObjects : MonoBehaviour
{
    /*  PROPERTIES    */
    
    public ArrayReader<Object> Objects => m_objects;

    [Validate("Objects, which are part of ZoneObjects must be disabled")]
    protected bool ValidateObjectsDisabled => m_objects.All(s => s == null || s.GetActive() == false);
    
    /*  ATTRIBUTES    */
    
    [SerializeField, NotNull, Tooltip("Objects that will get enabled/disabled")]
    private Object[] m_objects = EmptyArray<Object>.Value;
}
