using System;
using UnityEngine;

/// <summary>Value set in the inspector: a reference to a Unity object or a serialized managed value.</summary>
[Serializable]
public struct Value
{
    [SerializeField]
    private UnityEngine.Object m_object;
    [SerializeReference]
    private object m_managed;

    public object Object
    {
        get => m_object != null ? m_object : m_managed;
        set
        {
            m_object = value as UnityEngine.Object;
            m_managed = m_object is null ? value : null;
        }
    }
}
