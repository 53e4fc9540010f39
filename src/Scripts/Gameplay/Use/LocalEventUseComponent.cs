/*
 * A local use target that passes the using object to its serialized GameObjectEvent once
 * LocalUseComponent's conditions pass.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class LocalEventUseComponent : LocalUseComponent
{
    [SerializeField, FormerlySerializedAs("Event"), FormerlySerializedAs("LocalEvent")]
    [Tooltip("Local action invoked after successful use")]
    private GameObjectEvent m_localUseEvent;

    protected override void LocalUse(GameObject user)
    {
        m_localUseEvent.Invoke(user);
    }
}
