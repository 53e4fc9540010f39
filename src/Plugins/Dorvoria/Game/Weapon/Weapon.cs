using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Weapon tool.
/// </summary>
public class Weapon : Tool
{
    /// <summary>
    /// Defaults to an empty array rather than null when nothing is serialized.
    /// </summary>
    [UnityEngine.SerializeField]
    [ValidateChildComponents]
    [UnityEngine.Tooltip("Weapon modifications")]
    private WeaponModification[] m_modifications = EmptyArray<WeaponModification>.Value;

    /// <summary>
    /// Every "m_reloader ?" and "m_reloader &amp;&amp;" check uses Unity's object truthiness, so a
    /// destroyed reloader counts as absent, just like null.
    /// </summary>
    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Reloader component, when null weapon does not use ammo")]
    private WeaponReloader m_reloader;

    [NotNull]
    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Trigger component, defines how weapon fires")]
    private WeaponTrigger m_trigger;
    
    [NotNull]
    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Receiver component, performs firing")]
    private WeaponReceiver m_receiver;
    
    /// <summary>
    /// Weapon event
    /// </summary>
    public event WeaponEventDelegate Event;

    /// <summary>
    /// Whether weapon is currently reloading.
    /// </summary>
    public bool IsReloading => m_reloader && m_reloader.ReloadCooldown > 0;
    
    /// <summary>
    /// Whether the weapon is out of ammo.
    /// </summary>
    public bool IsOutOfAmmo => m_reloader && m_reloader.LoadedAmmoAmount == 0 && m_trigger.CanReload && !m_reloader.IsReloading;

    /// <summary>
    /// Whether weapon is ready to fire
    /// </summary>
    public bool IsReady => Trigger.IsReady && (!m_reloader || (!m_reloader.IsReloading && m_reloader.LoadedAmmoAmount > 0));

    [DisplayPlay(121)]
    public bool IsCharging
    {
        // Charging and firing state live only in the trigger; these properties just forward to it.
        get => m_trigger.IsCharging;
        set => m_trigger.IsCharging = value;
    }

    [DisplayPlay(131)]
    public bool IsFiring
    {
        get => m_trigger.IsFiring;
        set => m_trigger.IsFiring = value;
    }

    /// <summary>
    /// With no reloader, the range values come from AmmoStats.Default rather than from loaded ammo.
    /// </summary>
    public float AiMinimumRange => (m_reloader ? m_reloader.LoadedAmmo : AmmoStats.Default).AiMinimumRange;

    /// <summary>
    /// The ideal range of the weapon in meters.
    /// </summary>
    public float EffectiveRange => (m_reloader ? m_reloader.LoadedAmmo : AmmoStats.Default).EffectiveRange;

    /// <summary>
    /// The maximum range of the weapon in meters.
    /// </summary>
    public float Range => (m_reloader ? m_reloader.LoadedAmmo : AmmoStats.Default).Range;

    /// <summary>
    /// The reloader component that manages ammo, or null if weapon does not require ammo.
    /// </summary>
    public WeaponReloader Reloader => m_reloader;

    /// <summary>
    /// The weapon trigger that decides how weapon is fired.
    /// </summary>
    public WeaponTrigger Trigger => m_trigger;

    /// <summary>
    /// The weapon receiver that performs firing and causes damage.
    /// </summary>
    public WeaponReceiver Receiver => m_receiver;

    /// <summary>
    /// Weapon modifications.
    /// </summary>    
    public ArrayReader<WeaponModification> Modifications => m_modifications;

    /// <summary>
    /// Assumes the weapon currently has a User.
    /// </summary>
    public InventoryBase UserInventory => User.Inventory;
    
    /// <summary>
    /// Performs the hit test. Can be use by AI.
    /// </summary>
    /// <param name="hitPoint">The hit point.</param>
    /// <param name="hitNormal">The hit normal.</param>
    public GameObject HitTest(out UnityEngine.Vector3 hitPoint, out UnityEngine.Vector3 hitNormal)
    {
        var receiver = Receiver;

        // Pass the loaded ammo to receiver
        var ammo = m_reloader ? m_reloader.LoadedAmmo : AmmoStats.Default;

        // The same ammo choice as the range properties, so an AI hit test matches what the weapon
        // would actually fire.
        if (receiver.HitTest(ammo, out var hit))
        {
            hitPoint = hit.Position;
            hitNormal = hit.Normal;
            return hit.ColliderObject;
        }

        // Out parameters must be assigned on every path, so a miss yields zero vectors and a null
        // object.
        hitPoint = default;
        hitNormal = default;

        return null;
    }

    /// <summary>
    /// Notifies that attack phase has started
    /// </summary>
    /// <param name="stats">The ammo stats.</param>
    public void NotifyAttack(ref AmmoStats stats)
    {
        // Handlers get the stats by ref, so any change they make is visible to the caller after
        // this returns.
        RaiseEvent(WeaponEventKind.Attack, ref stats);
        SetAnimatorTrigger(AnimatorHash.Attack);
    }

    /// <summary>
    /// Notifies that attack phase has been aborted.
    /// </summary>
    /// <param name="stats">The ammo stats.</param>
    public void NotifyAttackAbort(ref AmmoStats stats)
    {
        RaiseEvent(WeaponEventKind.AttackAbort, ref stats);
        SetAnimatorTrigger(AnimatorHash.AttackAbort);
    }
    
    /// <summary>
    /// Notifies that weapon is aborted firing.
    /// </summary>
    /// <param name="stats">The ammo stats.</param>
    public void NotifyAbort(ref AmmoStats stats)
    {
        RaiseEvent(WeaponEventKind.Abort, ref stats);
        SetAnimatorTrigger(AnimatorHash.Abort);
    }

    /// <summary>
    /// Notifies that weapon has fired shot/s.
    /// </summary>
    /// <param name="stats">The ammo stats.</param>
    public void NotifyFire(ref AmmoStats stats)
    {
        RaiseEvent(WeaponEventKind.Fire, ref stats);
        SetAnimatorTrigger(AnimatorHash.Fire);
    }

    /// <summary>
    /// Notifies that weapon is being reloaded.
    /// </summary>
    public void NotifyReload(in AmmoStats stats)
    {
        // Make the events ref-safe
        AmmoStats eventValue = stats;
        // An in parameter is read-only and cannot be passed by ref, so handlers modify this copy
        // and the caller's stats stay unchanged.
        RaiseEvent(WeaponEventKind.Reload, ref eventValue);
        SetAnimatorTrigger(AnimatorHash.Reload);
    }
    
    /// <summary>
    /// Notifies that weapon has been aimed.
    /// </summary>
    /// <param name="aiming">Whether weapon is aimed.</param>
    public void NotifyAim(bool aiming, in AmmoStats stats)
    {
        // Make the events ref-safe
        AmmoStats eventValue = stats;
        // A false value raises Hip rather than a separate un-aim kind, and the animator gets a
        // bool instead of a trigger.
        RaiseEvent(aiming ? WeaponEventKind.Aim : WeaponEventKind.Hip, ref eventValue);
        SetAnimatorBool(AnimatorHash.Aim, aiming);
    }

    /// <summary>
    /// Raises <see cref="Event"/>
    /// </summary>
    /// <param name="eventKind">The event kind.</param>
    private void RaiseEvent(WeaponEventKind eventKind, ref AmmoStats stats)
    {
        // Does nothing when there are no subscribers.
        Event?.Invoke(eventKind, ref stats);
    }

    /// <summary>
    /// Gets the ammo display.
    /// </summary>
    /// <param name="ammo">The ammo item.</param>
    /// <param name="result">The string builder to fill.</param>
    public bool GetAmmoDisplay(out ItemDefinition ammo, StringBuilder result)
    {
        // Without a reloader this returns false and leaves result untouched.
        if (m_reloader)
        {
           m_reloader.GetAmmoDisplay(out ammo, result);
            return true;
        }

        ammo = null;
        return false;
    }
}
