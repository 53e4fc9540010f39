using UnityEngine;

/// <summary>
/// App use rule which depends on item count in container.
/// </summary>
public class InventoryHasItemsUseRule : UseRule
{
    /// <summary>
    /// Container to test for count.
    /// </summary>
    [SerializeField, NotNull] private Inventory m_inventory;

    private void Reset()
    {
        TryGetComponent(out m_inventory);
    }

    public override bool Test(GameObject user)
    {
        return m_inventory.UsedSlotCount > 0;
    }
}
