/*
 * A device that spends one charge of its ChargeDevice per use, either to top up a user's damaged
 * armor or to refill the first rechargeable item in the user's inventory. CanRefill accepts the
 * user if either is possible, and Refill tries the armor first, then the inventory.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class ArmorDevice : HealingDeviceBase
{
    protected override bool CanRefill(GameObject user) =>
        CanRefillArmor(user, out _) || CanRecharge(user, out _, out _, out _, out _);

    protected override void Refill(GameObject user)
    {
        // Each branch checks its target before TryConsumeCharge, so a charge is spent only when
        // something will be refilled, and at most one charge per call.
        if (ChargeDevice.ChargeCount > 0)
        {
            if (CanRefillArmor(user, out var armor) && ChargeDevice.TryConsumeCharge())
            {
                Assert.IsNotNull(armor.Definition);
                armor.SetArmor(armor.Definition, CalculateLevel(armor.Level, armor.Definition.MaxHP));
                return;
            }

            if (CanRecharge(user, out var inventory, out var slotIndex, out var stat, out var chargeLevel) && ChargeDevice.TryConsumeCharge())
            {
                Assert.IsNotNull(inventory);
                Assert.IsNotNull(stat);
                inventory.SetStat(slotIndex, stat, chargeLevel);
            }
        }
    }

    private bool CanRefillArmor(GameObject user, out Armor armor)
    {
        if (user.TryGetComponent(out armor))
        {
            // Level must be strictly between 0 and 1, so both full armor and armor at 0 are
            // skipped.
            return armor.Definition != null && armor.Level > 0.0f && armor.Level < 1.0f;
        }
        return false;
    }

    private bool CanRecharge(GameObject user, out Inventory inventory, out int slotIndex, out ItemStat stat, out PropertyValue chargeLevel)
    {
        if (user.TryGetComponent(out inventory))
        {
            // Slots are checked in order and the first chargeable one wins; the out values come
            // from CanCharge for that slot.
            for (int i = 0; i < inventory.SlotCount; i++)
            {
                if (inventory.TryGetSlot(i, out var item) && CanCharge(item, out stat, out chargeLevel))
                {
                    slotIndex = i;
                    return true;
                }
            }
        }

        slotIndex = -1;
        stat = null!;
        chargeLevel = 0;
        return false;
    }

    private bool CanCharge(InventoryItem item, out ItemStat chargeStat, out PropertyValue chargeStatValue)
    {
        if (item.Item is ToolItemDefinition tool)
        {
            // Weapons qualify only with a reloader, the Rechargeable stat, and fewer loaded rounds
            // than capacity. The refill sets the loaded amount to that capacity, so 12 of 30
            // becomes 30.
            if (tool.Prefab is Weapon weapon && weapon.Reloader != null
                && tool.Stats.Contains(RuntimeAssetCache<CommonStats>.Instance.Rechargeable)
                && GetLoadedAmmoAmount(weapon.Reloader, item, out var ammoCapacity) < ammoCapacity)
            {
                chargeStat = RuntimeAssetCache<CommonStats>.Instance.LoadedAmmoAmount;
                chargeStatValue = ammoCapacity;
                return true;
            }
        }

        // Batteries below full charge are set to 1.
        if (item.Item is BatteryDefinition && item.Stats.TryGet(RuntimeAssetCache<CommonStats>.Instance.ChargeLevel, out var stat) && stat.Float < 1.0f)
        {
            chargeStat = RuntimeAssetCache<CommonStats>.Instance.ChargeLevel;
            chargeStatValue = 1.0f;
            return true;
        }

        chargeStat = null!;
        chargeStatValue = default;
        return false;
    }

    private int GetLoadedAmmoAmount(WeaponReloader reloader, InventoryItem item, out int ammoCapacity)
    {
        // Capacity comes from the reloader for the item's loaded ammo type and is 0 without that
        // stat. The loaded count defaults to 0, so an item with no ammo type never counts as
        // chargeable.
        ammoCapacity = item.Stats.TryGet(RuntimeAssetCache<CommonStats>.Instance.LoadedAmmo, out var stat)
            ? reloader.GetAmmoCapacity(stat.Object as ItemDefinition)
            : 0;
        return item.Stats.TryGet(RuntimeAssetCache<CommonStats>.Instance.LoadedAmmoAmount, out var count)
            ? count.Int
            : default;
    }
}
