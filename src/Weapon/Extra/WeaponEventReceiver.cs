/*
 * Abstract base for components that react to one weapon's events. Awake creates the handler
 * delegate, OnEnable subscribes it to the weapon and OnDisable removes it, so events arrive only
 * while the component is enabled. HandleEvent passes on only the kinds selected in m_events to the
 * subclass's OnEvent. The CallRpc overloads forward to the base RPC call with this component's
 * weapon.
 */
using Rock.Attributes;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Networking;

/// <summary>
/// Base class for handling weapon events without using weapon provided feedbacks.
/// </summary>
public abstract class WeaponEventReceiver : WeaponEventReceiverBase
{
    [NotNull, SerializeField]
    private Weapon m_weapon;

    [SerializeField, Tooltip("Event handled by this component"), EnumFlag, FormerlySerializedAs("m_eventType")]
    private WeaponEventKind m_events;

    /// <summary>
    /// Assigned in Awake, which Unity runs before OnEnable, so the handler exists before it is
    /// subscribed.
    /// </summary>
    private WeaponEventDelegate m_handler;

    [Validate("Required component Weapon is missing")]
    protected bool ValidateWeapon => m_weapon == null || m_weapon.gameObject == gameObject;

    /// <summary>
    /// Event handled by this component.
    /// </summary>
    public WeaponEventKind HandledEvents => m_events;
    public Weapon Weapon => m_weapon;

    protected virtual void OnEnable()
    {
        m_weapon.Event += m_handler;
    }

    protected virtual void OnDisable()
    {
        m_weapon.Event -= m_handler;
    }

    #region Unity lifecycle

    protected override void Awake()
    {
        m_handler = HandleEvent;
        base.Awake();
    }

    #endregion

    protected abstract void OnEvent(WeaponEventKind eventType, ref AmmoStats stats);

    protected void CallRpc()
    {
        CallRpc(m_weapon);
    }

    protected void CallRpc(NetworkConnection target)
    {
        CallRpc(m_weapon, target);
    }

    private void HandleEvent(WeaponEventKind eventType, ref AmmoStats stats)
    {
        // This is a mask test: with m_events set to Fire and Reload, a Fire event passes, and any
        // kind sharing no bit with the mask is ignored.
        if ((eventType & m_events) != 0)
        {
            OnEvent(eventType, ref stats);
        }   
    }
}
