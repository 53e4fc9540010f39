/*
 * Feeds every valid item in a sibling Inventory into ItemMemory. It rereads the slots only when
 * the inventory's Version differs from the one seen on the last Scan, so an unchanged inventory
 * costs one comparison.
 */
using UnityEngine;

public class KnownItemsInventory : KnownItemsSource
{
    [NotNull] [SerializeField] private Inventory m_inventory;

    public override int SlotCount => m_inventory.SlotCount;
        
    protected override void Reset()
    {
        base.Reset();
        TryGetComponent(out m_inventory);
    }

    public override void Scan(ItemMemory memory)
    {
        if (m_version != m_inventory.Version)
        {
            m_version = m_inventory.Version;

            var slots = m_inventory.Slots;
            for (int i = 0; i < slots.Count; i++)
            {
                var slot = slots[i];
                if (slot.IsValid)
                {
                    memory.AddKnownItem(slot.Item);
                }
            }
        }
    }

    /// <summary>
    /// Starts at -1, so the first Scan rereads every slot unless the inventory version is itself
    /// -1.
    /// </summary>
    private int m_version = -1;
}
