/*
 * Concrete multi-item magazine reloader. Its accepted ammo types and HUD format come from a shared
 * WeaponReloaderItemsDefinition asset, while capacity, reload time and stats are set per
 * component.
 */
using System;
using UnityEngine;

/// <summary>
/// Weapon reloader that support multiple items as ammo
/// </summary>
public class WeaponReloaderItems : WeaponReloaderDefault
{
    [SerializeField] private int m_ammoCapacity = 50;
    /// <summary>
    /// Whole seconds, returned as a float by ReloadDuration.
    /// </summary>
    [SerializeField] private int m_reloadDuration = 1;
    [NotNull] [SerializeField] private WeaponReloaderItemsDefinition m_definition;
    [SerializeField] private AmmoStats m_stats = AmmoStats.Default;

    #region Properties

    /// <summary>
    /// Weapon reloader items definition
    /// </summary>
    public WeaponReloaderItemsDefinition Definition => m_definition;

    /// <inheritdoc />
    public override ReadOnlySpan<ItemDefinition> Ammunition => m_definition.Ammunition;

    /// <inheritdoc />
    public override int AmmoCapacity => m_ammoCapacity;

    /// <inheritdoc />
    public override float ReloadDuration => m_reloadDuration;

    /// <inheritdoc />
    public override string DisplayFormat => m_definition.DisplayFormat;

    #endregion

    #region Items Reloader Methods

    /// <inheritdoc />
    protected override void GetLoadedAmmo(out AmmoStats ammoStats)
    {
        ammoStats = m_stats;
        // Every ammo type shares these stats, with Item replaced by the loaded type, or by null
        // when nothing is loaded.
        ammoStats.Item = LoadedAmmoItem;
    }

    #endregion
}
