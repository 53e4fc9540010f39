/*
 * Abstract base for reloaders that keep a count of one inventory item type as a magazine;
 * subclasses supply Ammunition, AmmoCapacity, ReloadDuration and DisplayFormat. Reload checks for
 * room and for some accepted ammo in the inventory, then starts the inherited countdown.
 * OnReloadFinished moves rounds out of the inventory through LoadAmmo, trying the loaded type
 * first. SwitchAmmo unloads the current type back into the inventory, selects the next type held,
 * then reloads. Every change to the loaded type or count goes through SetLoadedAmmo, which tells
 * m_sync.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Default weapon reloader using inventory items as ammunition
/// Max ammo is limited by a max magazine
/// </summary>
public abstract class WeaponReloaderDefault : WeaponReloader
{
    [NotNull] [SerializeField] private WeaponReloaderSync m_sync;
    [SerializeField] private ItemDefinition m_loadedAmmo;
    /// <summary>
    /// Rounds in the magazine, forced to 0 by SetLoadedAmmo whenever no item is loaded.
    /// </summary>
    [SerializeField] private int m_loadedAmmoAmount;

    #region Properties

    /// <inheritdoc />
    public override int LoadedAmmoAmount => m_loadedAmmoAmount;

    /// <inheritdoc />
    public override ItemDefinition LoadedAmmoItem => m_loadedAmmo;

    /// <summary>
    /// Display format of ammo amount in HUD
    /// </summary>
    public abstract string DisplayFormat { get; }

    #endregion

    #region Unity Callbacks

    protected virtual void OnDisable()
    {
        m_reloadCooldown = 0f;
    }
    
    protected virtual void Update()
    {
        // Unlike the battery reloader, the reload step runs every frame while enabled.
        UpdateReload(Time.deltaTime);
    }

    #endregion

    #region Defaults Reloader Methods

    /// <inheritdoc />
    public override void SetLoadedAmmo(ItemDefinition ammo, int amount)
    {
        if (ammo == null)
            amount = 0;
        // Identical values return early, so m_sync only hears about real changes; an empty
        // magazine re-enables the component so Update runs.
        if (m_loadedAmmo != ammo || m_loadedAmmoAmount != amount)
        {
            m_loadedAmmo = ammo;
            m_loadedAmmoAmount = amount;
            m_sync.OnLoadedAmmoChanged(ammo, amount);
            if (m_loadedAmmoAmount == 0)
                enabled = true;
        }
    }
    
    /// <summary>
    /// Load an ammunition from user inventory, will take ammos as much as possible and replace current loaded ammo
    /// </summary>
    /// <returns>Return true on success, false if currently loaded ammo is different from loaded ammo or nothing has changed</returns>
    public bool LoadAmmo(InventoryBase inventory, ItemDefinition ammo, int amountToLoad = int.MaxValue)
    {
        ItemDefinition previousAmmo = null;
        int previousAmmoAmount = 0;
        // A different type with rounds still loaded is swapped whole. E.g. with capacity 30, 10 of
        // A loaded and B asked, up to 30 B are taken and the 10 A are returned.
        if (m_loadedAmmoAmount > 0 && m_loadedAmmo != ammo) // Current ammo is changed, return previous one in inventory
        {
            previousAmmo = m_loadedAmmo;
            previousAmmoAmount = m_loadedAmmoAmount;
            amountToLoad = Math.Min(amountToLoad, AmmoCapacity);
        }
        else // Ammo may have changed or just count has changed
        {
            // The same type, or an empty magazine, is topped up: with 10 of 30 loaded, at most 20
            // are asked for.
            amountToLoad = Math.Min(amountToLoad, AmmoCapacity - m_loadedAmmoAmount);
        }
        
        // With InfiniteAmmo, the full request counts as removed without touching the inventory.
        int amountRemoved = DevSettings.Instance.InfiniteAmmo ? amountToLoad : inventory.Remove(Weapon.User.gameObject, ammo, amountToLoad);
        if (amountRemoved > 0)
        {
            // Subtracting the returned rounds keeps the count right in both cases: a swap gives 10
            // - 10 + 30 = 30, a top-up gives 10 - 0 + 20 = 30.
            SetLoadedAmmo(ammo, m_loadedAmmoAmount - previousAmmoAmount + amountRemoved);
            if (previousAmmo != null && previousAmmoAmount > 0 && !DevSettings.Instance.InfiniteAmmo)
                inventory.Add(Weapon.User.gameObject, previousAmmo, PropertySetReader.EmptySet, previousAmmoAmount);
        }

        // When nothing was taken from the inventory, nothing changed and false is returned.
        return m_loadedAmmo == ammo && amountRemoved > 0;
    }

    public bool LoadAmmo(ItemDefinition ammo, int amountToLoad = int.MaxValue)
    {
        return LoadAmmo(UserInventory, ammo, amountToLoad);
    }

    /// <summary>
    /// Unload currently loaded ammo into user inventory
    /// </summary>
    public bool UnloadAmmo()
    {
        if (m_loadedAmmoAmount > 0 && m_loadedAmmo != null)
        {
            // If the inventory will not take the whole batch, the rounds stay loaded and false is
            // returned; an empty magazine simply returns true.
            if (!DevSettings.Instance.InfiniteAmmo && !UserInventory.AddBatch(Weapon.User.gameObject, m_loadedAmmo, PropertySetReader.EmptySet, m_loadedAmmoAmount))
                return false;
            SetLoadedAmmo(null, 0);
        }
        return true;
    }

    /// <inheritdoc />
    public override bool ConsumeAmmo(int amountToConsume)
    {
        if (m_loadedAmmo != null && m_loadedAmmoAmount >= amountToConsume)
        {
            SetLoadedAmmo(m_loadedAmmo, m_loadedAmmoAmount - amountToConsume);
            return true;
        }
        return false;
    }

    /// <inheritdoc />
    public override bool SwitchAmmo(bool forward)
    {
        // The new type is selected with zero rounds so the reload fills it first; true is returned
        // even when Reload declines to start.
        if (TryGetNextAmmo(forward, out var ammo) && UnloadAmmo())
        {
            SetLoadedAmmo(ammo, 0);
            Reload();
            return true;
        }
        return false;
    }

    /// <inheritdoc />
    public override bool Reload()
    {
        // Refuses while reloading, when the trigger blocks it, when the magazine is full, or when
        // no accepted ammo type is in the inventory.
        if (IsReloading || !Weapon.Trigger.CanReload || m_loadedAmmoAmount >= AmmoCapacity || !HasAmmo())
            return false;
        Weapon.NotifyReload(LoadedAmmo);
        StartReload();
        return true;
    }

    /// <inheritdoc />
    protected override void OnReloadFinished()
    {
        // The loaded type is tried first; if none is loaded or none of it could be taken, each
        // type is tried in list order until one loads.
        if (m_loadedAmmo == null || !LoadAmmo(m_loadedAmmo))
        {
            var ammunition = Ammunition;
            for (int i = 0; i < ammunition.Length; i++)
            {
                var ammo = ammunition[i];
                if (LoadAmmo(ammo))
                    return;
            }
        }
    }

    private bool TryGetNextAmmo(bool forward, out ItemDefinition ammo)
    {
        var ammunitions = Ammunition;
        int dir = forward ? 1 : -1;
        // Adding Length keeps the index non-negative for the modulo. With [A, B, C] and B loaded,
        // forward starts at 1 + 3 + 1 = 5 and checks C then A; backward starts at 3 and checks A
        // then C.
        int currentAmmoId = (m_loadedAmmo != null ? ammunitions.IndexOf(m_loadedAmmo) : -1) + ammunitions.Length + dir;
        // Length - 1 steps visit each other type once and never the loaded one, so a single-type
        // list finds nothing.
        for (int i = 0; i < ammunitions.Length - 1; i++)
        {
            ammo = ammunitions[(currentAmmoId + i * dir) % ammunitions.Length];
            if (UserInventory.Contains(ammo, 1))
                return true;
        }

        ammo = null;
        return false;
    }

    /// <inheritdoc />
    public override void GetAmmoDisplay(out ItemDefinition ammo, StringBuilder result)
    {
        ammo = LoadedAmmoItem;
        // {0} is the loaded count and {1} the inventory amount of the loaded type.
        result.ConcatFormat(DisplayFormat, Format.Multiples(LoadedAmmoAmount), Format.Multiples(ammo != null && UserInventory != null ? UserInventory.GetAmount(ammo, int.MaxValue) : 0));
    }
    
    private bool HasAmmo()
    {
        if (m_loadedAmmo != null && UserInventory.Contains(m_loadedAmmo, 1))
            return true;
        var ammunition = Ammunition;
        for (int i = 0; i < ammunition.Length; i++)
        {
            var ammo = ammunition[i];
            if (UserInventory.Contains(ammo, 1))
                return true;
        }

        return false;
    }

    #endregion

    #region Unity Editor

    [Button(ButtonFlags.InEditMode)]
    private void Editor_ForceReload()
    {
        // Writes the count directly, bypassing SetLoadedAmmo and m_sync, so Reload sees room to
        // fill.
        m_loadedAmmoAmount = 0;
        Reload();
    }
    
    #endregion
}
