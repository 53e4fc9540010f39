/*
 * Fills a loot inventory with a random share of each stack in a source inventory. A validation
 * check confirms that the destroyed variant of the GridModuleDeath on the same object uses this
 * data.
 */
namespace Dorvoria
{
using UnityEngine.UIElements;
using UI = global::UI;

using System;
using UnityEditor;
using UnityEngine;

public class GridModuleDeathLootData : MonoBehaviour {
    [SerializeField, NotNull]
    [Tooltip("Inventory which are moved into loot inventory")]
    private Inventory m_inventory;

    [SerializeField, Range(0, 1)]
    [Tooltip("Amount of items moved into loot inventory")]
    private float m_inventoryLootAmount;

    [Validate("Destroyed variant prefab in GridModuleDeath does not have any component which handles GridModuleDeathLootData.")]
    private bool DestroyedVariantUsesData
    {
        get { return TryGetComponent(out GridModuleDeath gridModuleDeath) && gridModuleDeath.DestroyedVariant != null && gridModuleDeath.DestroyedVariant.IsUsingData<GridModuleDeathLootData>(); }
    }

    private void Reset() {
        m_inventory = GetComponent<Inventory>();
    }

    public void SetLoot(Inventory target) {
        // A loot amount of zero leaves the target untouched, capacity included.
        if (m_inventoryLootAmount > 0) {
            target.SetCapacity(m_inventory.Capacity);

            for (int i = 0; i < m_inventory.SlotCount; ++i) {
                if (m_inventory.TryGetSlot(i, out InventoryItem slot)) {
                    // Each slot draws its own fraction, clamped to 0 through 1. Example: a drawn
                    // 0.4 on a stack of 7 gives RoundToInt(2.8) = 3 items.
                    float lootAmount = Mathf.Clamp01(RandomUtil.Gaussian(m_inventoryLootAmount / 2, m_inventoryLootAmount));
                    slot.Amount = Mathf.RoundToInt(slot.Amount * lootAmount);
                    // Stacks that round down to zero are skipped.
                    if (slot.Amount > 0) {
                        target.Add(slot.Item, slot.Stats, slot.Amount, 0);
                    }
                }
            }
        }
    }
}

}
