/*
 * Uses the weapon's own coffee cup item as its ammo. Each shot wears down that item's Health stat
 * in the user's inventory until the cup is removed, while reload, ammo switching and HUD text are
 * all disabled.
 */
using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Weapon reloader using coffee cup consumable malus
/// </summary>
public class WeaponReloaderCoffeeCup : WeaponReloader
{
    [SerializeField] private AmmoStats m_stats = AmmoStats.Default;

    #region Properties

    /// <inheritdoc />
    public override ReadOnlySpan<ItemDefinition> Ammunition => ArrayUtility.CreateReadOnlySpan(ref m_stats.Item);

    /// <inheritdoc />
    public override int AmmoCapacity => 1;

    /// <inheritdoc />
    public override float ReloadDuration => 0f;

    /// <inheritdoc />
    public override int LoadedAmmoAmount => UserInventory != null && UserInventory.GetAmount(m_stats.Item) > 0 ? 1 : 0;

    /// <inheritdoc />
    public override ItemDefinition LoadedAmmoItem => m_stats.Item;

    #endregion

    #region IAmmoReloader Methods

    /// <inheritdoc />
    public override bool ConsumeAmmo(int amountToConsume)
    {
        // Only acts when the user inventory is an Inventory and the weapon's item sits in a slot
        // as a CoffeeCupItemDefinition; otherwise nothing is consumed and false is returned.
        if (Weapon.User.Inventory is Inventory inventory && inventory.TryFindSlot(Weapon.Item, 0, out int slot) && inventory.GetSlot(slot).Item is CoffeeCupItemDefinition coffeeCup)
        {
            ItemStat healthStat = RuntimeAssetCache<CommonStats>.Instance.Health;
            // Each call takes one use whatever amountToConsume is. An absent stat counts as full,
            // so with MaxUses 4 the health goes 1, 0.75, 0.5, 0.25, 0.
            float health = (inventory.TryGetStat(slot, healthStat, out var prop) ? prop.GetValueOrDefault(PropertyType.Float, 1f) : 1f) - 1f / coffeeCup.MaxUses;
            if (health > 0f)
                inventory.SetStat(slot, healthStat, health);
            // The small threshold also removes a cup left with rounding residue, as 1 minus three
            // thirds can leave.
            if (health < 1e-5)
                inventory.Remove(slot);

            return true;
        }

        return false;
    }
    
    /// <inheritdoc />
    public override void GetAmmoDisplay(out ItemDefinition ammo, StringBuilder result)
    {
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
    
    /// <inheritdoc />
    protected override void GetLoadedAmmo(out AmmoStats ammoStats)
    {
        ammoStats = m_stats;
    }

    #endregion
}
