using System;
using System.Text;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// Weapon reloader that use an item as inventory and an ammo type as stat modifier
/// </summary>
public class WeaponReloaderItem : WeaponReloader, IStatsProvider
{
    [SerializeField] private AmmoStats m_stats = AmmoStats.Default;

    #region Properties

    /// <inheritdoc />
    public override ReadOnlySpan<ItemDefinition> Ammunition => ArrayUtility.CreateReadOnlySpan(ref m_stats.Item);

    /// <inheritdoc />
    public override int AmmoCapacity => 1; // No magazine for items reloader

    /// <inheritdoc />
    public override int LoadedAmmoAmount => UserInventory != null && UserInventory.GetAmount(m_stats.Item) > 0 ? 1 : 0;

    /// <inheritdoc />
    public override ItemDefinition LoadedAmmoItem => m_stats.Item;
    
    /// <inheritdoc />
    public override float ReloadDuration => 0f; // No reload available

    #endregion

    #region Items Reloader Methods

    /// <inheritdoc />
    public override bool Reload()
    {
        return false; // Reload is not available for items reloader
    }

    /// <inheritdoc />
    public override bool SwitchAmmo(bool forward)
    {
        return false; // Can't change ammo
    }

    #endregion

    #region IHUDAmmoProvider Methods

    /// <inheritdoc />
    public override void GetAmmoDisplay(out ItemDefinition ammo, StringBuilder result)
    {
        ammo = m_stats.Item; // Display the current ammo type in HUD
        result.ConcatValue(Format.Multiples(UserInventory != null ? UserInventory.GetAmount(m_stats.Item, int.MaxValue) : 0));
    }

    #endregion

    #region IAmmoReloader Methods

    /// <inheritdoc />
    public override bool ConsumeAmmo(int amountToConsume)
    {
        return DevSettings.Instance.InfiniteAmmo || UserInventory.Remove(Weapon.User.gameObject, m_stats.Item, 1) == 1;
    }
    
    /// <inheritdoc />
    protected override void GetLoadedAmmo(out AmmoStats ammoStats)
    {
        ammoStats = m_stats;
    }

    /// <summary>
    /// Set stats when they are collected
    /// </summary>
    void IStatsProvider.GetStats(PropertySet result)
    {
        m_stats.GetStats(result);
    }

    #endregion
}
