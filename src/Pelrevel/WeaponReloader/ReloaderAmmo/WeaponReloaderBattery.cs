/*
 * Keeps one battery item loaded in the weapon as an energy pool. The battery's Energy is the
 * capacity, and shots draw from m_currentEnergyAmount. Reload and SwitchAmmo pick a slot by charge
 * level in TryGetAmmoSlot, store it in m_reloadSlotHint and start the inherited reload countdown.
 * OnReloadFinished then calls LoadAmmo, which takes the chosen battery out of the user's slot
 * inventory and puts the old one back with a ChargeLevel stat matching its leftover energy. Every
 * change of loaded battery or energy goes through SetLoadedAmmo, which forwards it to m_sync.
 */
using System;
using System.Text;
using Rock;
using UnityEngine;

/// <summary>
/// Weapon reloader using battery reloader
/// </summary>
public class WeaponReloaderBattery : WeaponReloader
{
    /// <summary>
    /// Battery item types this reloader accepts; any inventory slot whose item is not in this array
    /// is skipped when searching or loading.
    /// </summary>
    [NotNull] [SerializeField] private BatteryDefinition[] m_batteries = EmptyArray<BatteryDefinition>.Value;
    [NotNull] [SerializeField] private WeaponReloaderSync m_sync;
    [SerializeField] private float m_reloadDuration = 2f;
    [SerializeField] private string m_displayFormat = "{0} <size=72%>/ {1}</size>";
    [SerializeField] private AmmoStats m_stats = AmmoStats.Default;
    /// <summary>
    /// Null means no battery is loaded, which makes AmmoCapacity zero and ConsumeAmmo fail.
    /// </summary>
    [SerializeField] private BatteryDefinition m_loadedAmmo;
    
    /// <summary>
    /// Remaining energy of the loaded battery, from 0 up to its Energy when loaded through
    /// LoadAmmo.
    /// </summary>
    [SerializeField] private int m_currentEnergyAmount;

    /// <summary>
    /// Slot index chosen when the reload starts and read back by OnReloadFinished; -1 makes
    /// LoadAmmo unload without loading anything.
    /// </summary>
    private int m_reloadSlotHint;

    #region Properties

    /// <inheritdoc />
    public override ReadOnlySpan<ItemDefinition> Ammunition => m_batteries;

    /// <inheritdoc />
    public override int AmmoCapacity => m_loadedAmmo != null ? m_loadedAmmo.Energy : 0;

    /// <inheritdoc />
    public override int LoadedAmmoAmount => m_currentEnergyAmount;

    /// <inheritdoc />
    public override float ReloadDuration => m_reloadDuration;

    /// <inheritdoc />
    public override ItemDefinition LoadedAmmoItem => m_loadedAmmo;

    #endregion

    #region Unity Callbacks

    protected virtual void OnDisable()
    {
        // Drops any pending countdown; with a zero cooldown, Update stops calling UpdateReload
        // unless the weapon is firing.
        m_reloadCooldown = 0f;
    }
    
    protected virtual void Update()
    {
        // Skips the reload step when no countdown is running and the weapon is not firing.
        if (m_reloadCooldown <= 0f && !Weapon.IsFiring)
            return;
        
        UpdateReload(Time.deltaTime);
    }

    #endregion

    #region Battery Reloader Methods

    /// <inheritdoc />
    public override int GetAmmoCapacity(ItemDefinition ammo)
    {
        // Ammo other than a BatteryDefinition has no capacity.
        return ammo is BatteryDefinition battery ? battery.Energy : 0;
    }

    /// <inheritdoc />
    protected override void GetLoadedAmmo(out AmmoStats ammoStats)
    {
        ammoStats = m_stats;
    }

    /// <inheritdoc />
    public override void SetLoadedAmmo(ItemDefinition ammo, int amount)
    {
        var battery = ammo as BatteryDefinition;
        // Unchanged values return early, so m_sync is only told about real changes.
        if (m_loadedAmmo != battery || m_currentEnergyAmount != amount)
        {
            m_loadedAmmo = battery;
            m_currentEnergyAmount = amount;
            m_sync.OnLoadedAmmoChanged(battery, amount);
            // An empty battery re-enables the component so its Update runs again.
            if (m_currentEnergyAmount == 0)
                enabled = true;
        }
    }

    /// <inheritdoc />
    public override bool ConsumeAmmo(int amountToConsume)
    {
        // Fails without changing anything when no battery is loaded or the energy is short, e.g. 3
        // left and 5 asked.
        if (m_loadedAmmo != null && m_currentEnergyAmount >= amountToConsume)
        {
            SetLoadedAmmo(m_loadedAmmo, m_currentEnergyAmount - amountToConsume);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unload the current battery into user inventory
    /// </summary>
    public bool UnloadAmmo()
    {
        // With no battery loaded, AddAmmoToInventory returns true and this only clears state; if
        // the inventory refuses the battery, it stays loaded and false is returned.
        if (AddAmmoToInventory(m_loadedAmmo, m_currentEnergyAmount))
        {
            SetLoadedAmmo(null, 0);
            return true;
        }
        return false;
    }

    /// <inheritdoc />
    public override bool Reload()
    {
        // Proceeds only when no battery is loaded or the loaded one is not full; direction 0 then
        // asks TryGetAmmoSlot for the fullest battery above the current charge.
        return (m_loadedAmmo == null || m_currentEnergyAmount < m_loadedAmmo.Energy) && SwitchAmmo(0);
    }

    /// <inheritdoc />
    public override bool SwitchAmmo(bool forward)
    {
        return SwitchAmmo(forward ? +1 : -1);
    }

    private bool SwitchAmmo(int direction)
    {
        // Nothing starts while a reload is running, while the trigger disallows it, or when no
        // slot is found; the energy itself only changes later in OnReloadFinished.
        if (!IsReloading && Weapon.Trigger.CanReload && TryGetAmmoSlot(direction, out int slot))
        {
            m_reloadSlotHint = slot; // To not get confused when ammo are all in the same inventory slot
            Weapon.NotifyReload(LoadedAmmo);
            StartReload();
            return true;
        }
        return false;
    }

    /// <inheritdoc />
    protected override void OnReloadFinished()
    {
        LoadAmmo(m_reloadSlotHint);
    }

    private bool TryGetAmmoSlot(int direction, out int slotIndex)
    {
        slotIndex = -1;

        // Current charge as a fraction, e.g. 40 of 100 energy gives 0.4; with no battery it is 0.
        float level = m_loadedAmmo != null ? Mathf.Clamp01((float)m_currentEnergyAmount / m_loadedAmmo.Energy) : 0f;
        float chargeLevel = level;
        // Stepping back from an empty or absent battery behaves like a plain reload.
        if (level == 0f && direction < 0)
            direction = 0;

        if (UserInventory is InventorySlotsBase slots)
        {
            int slotCapacity = slots.Capacity;
            for (int i = 0; i < slotCapacity; i++)
            {
                if (!slots.TryGetSlot(i, out var slot) || !m_batteries.Contains(slot.Item)) 
                    continue;

                // A battery slot without a ChargeLevel stat counts as fully charged.
                float bChargeLevel = slot.Stats.TryGet(RuntimeAssetCache<CommonStats>.Instance.ChargeLevel, out var prop) ? prop.Float : 1f;
                // Direction 0 keeps the highest charge above the current one: with batteries at
                // 0.3, 0.6 and 0.9 and level 0.4, it picks 0.9.
                if (direction == 0 && bChargeLevel > chargeLevel)
                {
                    // Full charge reload
                    chargeLevel = bChargeLevel;
                    slotIndex = i;
                    continue;
                }
                
                // Forward keeps the lowest charge still above the current one: in the same
                // example, 0.6.
                if (direction > 0 && bChargeLevel > level) // Look for a full next battery
                {
                    if (slotIndex < 0 || bChargeLevel < chargeLevel)
                    {
                        chargeLevel = bChargeLevel;
                        slotIndex = i;
                        continue;
                    }
                }

                // Backward keeps the highest charge still below the current one: in the same
                // example, 0.3.
                if (direction < 0 && bChargeLevel < level) // Look for the next empty battery
                {
                    if (slotIndex < 0 || bChargeLevel > chargeLevel)
                    {
                        chargeLevel = bChargeLevel;
                        slotIndex = i;
                        continue;
                    }
                }
            }
        }
        
        // With a direction but no match, slotIndex stays -1 and true is still returned. The reload
        // then ends with the current battery put back and nothing loaded.
        return slotIndex >= 0 || direction != 0; // If force reload, return empty battery if no other
    }

    /// <summary>
    /// Load an ammo from a slot, removes from inventory the loaded ammo
    /// </summary>
    public void LoadAmmo(int slotHint)
    {
        if (UserInventory is InventorySlotsBase slots)
        {
            // Load ammo
            BatteryDefinition previousAmmo = m_loadedAmmo;
            // The old battery and its energy are captured before SetLoadedAmmo overwrites them, so
            // they can be returned afterwards.
            int previousEnergyAmount = m_currentEnergyAmount;
            if (RemoveAmmoFromInventory(slots, slotHint, out var ammo, out int energyAmount))
            {
                SetLoadedAmmo(ammo, energyAmount);
                // With InfiniteAmmo set, the old battery is not added back, because
                // AddAmmoToInventory returns before calling Add.
                AddAmmoToInventory(previousAmmo, previousEnergyAmount);
            }
        }
    }

    private bool RemoveAmmoFromInventory(InventorySlotsBase slots, int slotHint, out BatteryDefinition ammo, out int energyAmount)
    {
        // A negative hint means unload: success with no battery and zero energy.
        if (slotHint < 0)
        {
            ammo = null;
            energyAmount = 0;
            return true;
        }
        
        int slotCapacity = slots.Capacity;
        for (int c = 0; c < slotCapacity; c++)
        {
            // Scanning starts at the hinted slot and wraps, e.g. hint 5 in 8 slots checks 5, 6, 7,
            // 0 … 4. If that slot no longer holds a battery, the next one found is taken.
            int i = (slotHint + c) % slotCapacity;
            if (!slots.TryGetSlot(i, out var slot) || !m_batteries.Contains(slot.Item)) 
                continue;

            float chargeLevel = slot.Stats.TryGet(RuntimeAssetCache<CommonStats>.Instance.ChargeLevel, out var prop) ? prop.Float : 1f;
            ammo = (BatteryDefinition)slot.Item;
            // Energy is rebuilt from the stored charge, e.g. Energy 100 at 0.6 gives 60.
            energyAmount = Mathf.RoundToInt(ammo.Energy * chargeLevel);
            // Only one item is removed from that slot, as one slot may hold several batteries.
            slots.Remove(Weapon.User.gameObject, slot.Item, slot.Stats, 1, i);
            return true;
        }

        ammo = null;
        energyAmount = 0;
        return false;
    }

    private bool AddAmmoToInventory(BatteryDefinition ammo, int energyAmount)
    {
        if (ammo)
        {
            // m_tmpSet is a single static set shared by all instances, so it is cleared before
            // each use.
            m_tmpSet.Clear();
            // The stored charge is the leftover fraction, e.g. 40 of 100 energy becomes 0.4.
            m_tmpSet.Set(RuntimeAssetCache<CommonStats>.Instance.ChargeLevel,
                Mathf.Clamp01((float)energyAmount / ammo.Energy));
            // With InfiniteAmmo, the battery is not added, yet the call reports success.
            return DevSettings.Instance.InfiniteAmmo || UserInventory.Add(Weapon.User.gameObject, ammo, m_tmpSet) > 0;
        }

        return true;
    }

    #endregion

    #region IHUDAmmoProvider Methods

    /// <inheritdoc />
    public override void GetAmmoDisplay(out ItemDefinition ammo, StringBuilder result)
    {
        ammo = LoadedAmmoItem;
        // Shows the loaded energy, then how many of the loaded battery item the inventory holds.
        result.ConcatFormat(m_displayFormat, Format.Multiples(LoadedAmmoAmount), Format.Multiples(ammo != null && UserInventory != null ? UserInventory.GetAmount(ammo, int.MaxValue) : 0));
    }

    #endregion

    #region Unity Editor
    
    [Button(ButtonFlags.InEditMode)]
    private void Editor_ForceReload()
    {
        // Writes the field directly, skipping SetLoadedAmmo and so the m_sync notification, before
        // asking for a reload.
        m_currentEnergyAmount = 0;
        Reload();
    }
    
    static PropertySet m_tmpSet = new PropertySet(1);

    #endregion
}
