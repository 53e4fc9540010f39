using UnityEngine;

public struct BuildingInventory
{
    public static readonly BuildingInventory Infinite = default;

    private readonly Inventory m_inventory;

    public BuildingInventory(Inventory inventory)
    {
        m_inventory = inventory;
    }

    /// <summary>
    /// Returns true if the building inventory contains the given item.
    /// </summary>
    public bool Contains(ItemDefinition item, int amount = 1)
    {
        return m_inventory == null || m_inventory.Contains(item, amount);
    }

    /// <summary>
    /// Add an item to the building inventory.
    /// </summary>
    public bool TryAdd(ItemDefinition item, PropertySetReader stats, int amount)
    {
        return m_inventory == null || m_inventory.AddBatch(item, amount, stats);
    }

    /// <summary>
    /// Remove an item to the building inventory.
    /// </summary>
    public bool TryRemove(ItemDefinition item, int amount = 1)
    {
        if (m_inventory == null)
        {
            return true;
        }

        if (amount == 1)
        {
            return m_inventory.Remove(item, 1) == 1;
        }

        if (m_inventory.Contains(item, amount))
        {
            m_inventory.Remove(item, amount);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Remove an item to the building inventory and get its stats.
    /// </summary>
    public bool TryRemove(ItemDefinition item, PropertySet removedItemStats)
    {
        removedItemStats.Clear();

        if (m_inventory == null)
        {
            return true;
        }

        if (m_inventory.TryFindSlot(item, 0, out int index))
        {
            InventoryItem removedItem = m_inventory.GetSlot(index);
            removedItemStats.SetStats(removedItem.Stats);

            return m_inventory.Remove(index, 1) == 1;
        }

        return false;
    }

    /// <summary>
    /// Returns the total amount of an item in the inventory. This can be big amounts for stackable items.
    /// </summary>
    public int GetAmount(ItemDefinition item)
    {
        if (m_inventory == null)
        {
            return 999;
        }

        return m_inventory.GetAmount(item);
    }

    /// <summary>
    /// Returns the health of an item without removing it from the inventory. Can be fractional.
    /// </summary>
    public float GetHealthStat(ItemDefinition item)
    {
        if (m_inventory == null)
        {
            return 1;
        }

        ItemStat healthStat = RuntimeAssetCache<CommonStats>.Instance.Health;
        FindSlot(item, healthStat, out int index, out _);
        if (index >= 0)
        {
            if (!m_inventory.TryGetStat(index, healthStat, out PropertyValue stat))
            {
                return 1;
            }

            return stat.GetValueOrDefault(PropertyType.Float, 1f);
        }
        return 0;
    }

    /// <summary>
    /// Change the health of an item and return the amount of health that was not used. Remove the item if health reaches 0.
    /// </summary>
    public float ChangeHealthStat(ItemDefinition item, float change)
    {
        if (m_inventory == null)
        {
            // the full change will remain
            return change;
        }

        ItemStat healthStat = RuntimeAssetCache<CommonStats>.Instance.Health;
        FindSlot(item, healthStat, out int index, out int amount);
        if (index >= 0)
        {
            float initialHealth;
            if (m_inventory.TryGetStat(index, healthStat, out PropertyValue stat))
            {
                initialHealth = stat.GetValueOrDefault(PropertyType.Float, 1f);
            }
            else
            {
                initialHealth = 1;
            }

            float newHealth = Mathf.Clamp01(initialHealth + change / amount);
            change = (newHealth - initialHealth) * amount;

            if (newHealth > 0)
            {
                m_inventory.SetStat(index, healthStat, newHealth);
            }
            else
            {
                m_inventory.Remove(index);
            }

            return change;
        }
        return 0;
    }

    private void FindSlot(ItemDefinition item, ItemStat healthStat, out int slotIndex, out int amount)
    {
        slotIndex = -1;
        amount = int.MaxValue;

        for (int i = 0; i < m_inventory.SlotCount; i++)
        {
            InventoryItem inventoryItem = m_inventory.GetSlot(i);
            if (inventoryItem.Item == item)
            {
                if (slotIndex == -1)
                {
                    slotIndex = i;
                    amount = inventoryItem.Amount;
                }
                else
                {
                    // prefer to pick a slot with health stat
                    if (inventoryItem.Stats.Contains(healthStat))
                    {
                        // prefer to pick a slot with lower amount
                        if (inventoryItem.Amount < amount)
                        {
                            slotIndex = i;
                            amount = inventoryItem.Amount;
                        }
                    }
                }
            }
        }
    }

    public static implicit operator BuildingInventory(Inventory inventory)
    {
        return new BuildingInventory(inventory);
    }
}
