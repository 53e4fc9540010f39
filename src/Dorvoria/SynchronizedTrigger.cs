/*
 * Mirrors this component's enabled state from the server to clients. Every enable or disable
 * toggles the object list, fires the matching event and marks the component dirty. Serialization
 * sends only the enabled flag, so a receiver setting it runs the same OnEnable or OnDisable
 * locally.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class SynchronizedTrigger : NetworkBehaviour
{
    [SerializeField, Tooltip("Triggers when this gets enabled")]
    private UnityEvent m_onEnableEvent;
    [SerializeField, Tooltip("Triggers when this gets disabled")]
    private UnityEvent m_onDisableEvent;
    [SerializeField, ObjectList("Enable", "Disable", "Objects enabled when this enabled", "Objects disabled when this enabled")]
    private ObjectList m_objectList = ObjectList.Empty;

    private void OnEnable()
    {
        m_objectList.Enable(true);
        m_onEnableEvent.Invoke();
        // Setting every dirty bit makes the new enabled value go out on the next sync.
        SetDirtyBit(uint.MaxValue);
    }

    private void OnDisable()
    {
        m_objectList.Enable(false);
        m_onDisableEvent.Invoke();
        SetDirtyBit(uint.MaxValue);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WriteBool(enabled);

        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        enabled = reader.ReadBool();
    }
}
