using Rock.Attributes;
using UnityEngine;

/// <summary>
/// Invokes a unity event when weapon event is generated
/// </summary>
public class WeaponEvent : WeaponEventReceiver
{
    [SerializeField, Tooltip("Event invoked when weapon event received")]
    private UnityEngine.Events.UnityEvent m_event;

    protected override void OnEvent(WeaponEventKind eventType, ref AmmoStats stats)
    {
        m_event.Invoke();
        CallRpc();
    }

    public override void HandleRpc()
    {
        m_event.Invoke();
    }
}
