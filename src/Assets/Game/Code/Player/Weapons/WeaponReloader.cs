/*
 * Base for components that hold a weapon's loaded ammo and time its reloads. Subclasses supply the
 * ammo list, capacity, duration, loaded item and count, plus the consume, reload and switch logic.
 * This class builds LoadedAmmo from the loaded item with weapon modifications and the dev damage
 * multiplier. StartReload sets a countdown and enables the component. UpdateReload then counts it
 * down, calls OnReloadFinished at zero, and once idle either reloads again at or below a threshold
 * or disables itself.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A component that holds weapon's ammo and reloads ammo on command.
/// </summary>
public abstract class WeaponReloader : NetworkBehaviour
{
    [NotNull]
    [SerializeField]
    private Weapon m_weapon;

    /// <summary>
    /// Seconds left in the current reload; any positive value means reloading.
    /// </summary>
    protected float m_reloadCooldown;

    public abstract ReadOnlySpan<ItemDefinition> Ammunition { get; }
    public abstract int AmmoCapacity { get; }
    public abstract float ReloadDuration { get; }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0001:Simplify Names")]
    [DisplayPlay(40)]
    public abstract int LoadedAmmoAmount { get; }
    public abstract ItemDefinition LoadedAmmoItem { get; }
    public float ReloadCooldown => m_reloadCooldown;

    public AmmoStats LoadedAmmo
    {
        get
        {
            // Recomputed on every access; modifications run in the order Weapon.Modifications
            // yields them.
            GetLoadedAmmo(out var ammoStats);

            // Get ammo stats
            foreach (var modification in Weapon.Modifications)
            {
                modification.Apply(ref ammoStats);
            }
            // Applied after all modifications, so it scales already-modified damage.
            ammoStats.Damage *= DevSettings.Instance.WeaponDamageMultiplier;
            return ammoStats;
        }
    }

    /// <summary>
    /// Is reloader reloading
    /// </summary>
    [DisplayPlay(73)]
    public bool IsReloading => m_reloadCooldown > 0f;

    /// <summary>
    /// Reload progress in range 0 .. 1. Smoothly interpolates since start of reload to the end.
    /// </summary>
    public float ReloadProgress
    {
        get
        {
            var duration = ReloadDuration;
            // Duration 2 with 0.5 s left gives 0.75; a zero duration reports 1.
            return duration > 0 ? 1f - ReloadCooldown / duration : 1f;
        }
    }

    /// <summary>
    /// Weapon component that this reloader supports.
    /// </summary>
    public Weapon Weapon => m_weapon;
    public InventoryBase UserInventory => Weapon.UserInventory;

    protected override void Reset()
    {
        base.Reset();
        TryGetComponent(out m_weapon);
    }

    protected abstract void GetLoadedAmmo(out AmmoStats ammoStats);

    public abstract bool ConsumeAmmo(int amountToConsume);

    public abstract bool Reload();
    public abstract bool SwitchAmmo(bool forward);

    public abstract void GetAmmoDisplay(out ItemDefinition ammo, StringBuilder result);

    protected virtual void OnReloadFinished()
    {

    }

    /// <summary>
    /// Returns the capacity of specified ammo.
    /// </summary>
    public virtual int GetAmmoCapacity(ItemDefinition ammo)
    {
        // By default every ammo type shares one capacity.
        return AmmoCapacity;
    }

    public virtual void SetLoadedAmmo(ItemDefinition ammo, int amount)
    {
        // Subclasses that allow setting ammo directly must override this; the base always throws.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Starts reloading.
    /// </summary>
    protected void StartReload(float duration = -1)
    {
        // Any negative duration, including the default -1, means using ReloadDuration.
        m_reloadCooldown = duration >= 0 ? duration : ReloadDuration;
        enabled = true;
    }

    protected void UpdateReload(float deltaTime, int autoReloadAmmoAmount = 0)
    {
        // Update the timer
        if (m_reloadCooldown > deltaTime)
        {
            // While time remains, the frame's delta is subtracted; 0.5 s left minus 0.016 leaves
            // 0.484.
            m_reloadCooldown -= deltaTime;
        }

        // Finish it
        else if (m_reloadCooldown > 0f)
        {
            // Disabled before OnReloadFinished runs, so an override that calls StartReload enables
            // the component again.
            enabled = false;
            m_reloadCooldown = 0;
            OnReloadFinished();
        }
        else
        {

            // Auto reload
            if (autoReloadAmmoAmount >= 0 && LoadedAmmoAmount <= autoReloadAmmoAmount)
            {
                // The default threshold of 0 reloads only when empty, and any negative threshold
                // turns auto-reload off.
                Reload();
            }
            else
            {
                enabled = false;
            }
        }
    }
}
