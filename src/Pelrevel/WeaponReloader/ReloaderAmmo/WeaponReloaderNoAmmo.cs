/*
 * Lets a weapon fire endlessly with nothing to load: it always reports one round, every consume
 * succeeds, reload and switching are refused, and stats come from the AmmoDefinition.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

/// <summary>
/// Weapon that consumes no ammunition of any kind
/// </summary>
public class WeaponReloaderNoAmmo : WeaponReloader
{
    /// <summary>
    /// Unsafe.As in Ammunition treats this field as an ItemDefinition to build a one-element span
    /// over it.
    /// </summary>
    [NotNull] [SerializeField] private AmmoDefinition m_definition;

    #region Properties

    /// <inheritdoc />
    public override ReadOnlySpan<ItemDefinition> Ammunition => ArrayUtility.CreateReadOnlySpan(ref Unsafe.As<AmmoDefinition, ItemDefinition>(ref m_definition));

    /// <inheritdoc />
    public override int LoadedAmmoAmount => 1;

    /// <inheritdoc />
    public override ItemDefinition LoadedAmmoItem => m_definition;
    
    /// <inheritdoc />
    public override int AmmoCapacity => 1;

    /// <inheritdoc />
    public override float ReloadDuration => 0f;

    #endregion
    
    #region IAmmoReloader Methods

    /// <inheritdoc />
    public override bool ConsumeAmmo(int amountToConsume)
    {
        // The requested amount is ignored and nothing changes.
        return true;
    }
    
    /// <inheritdoc />
    protected override void GetLoadedAmmo(out AmmoStats ammoStats)
    {
        ammoStats = m_definition.AmmoStats;
    }

    /// <inheritdoc />
    public override void GetAmmoDisplay(out ItemDefinition ammo, StringBuilder result)
    {
        // No HUD text is written and no ammo item is given.
        ammo = null;
    }

    /// <inheritdoc />
    public override bool Reload()
    {
        return false;
    }

    /// <inheritdoc />
    public override bool SwitchAmmo(bool forward)
    {
        return false;
    }

    #endregion
}
