/// <summary>
/// Pairs a producer with a recipe; PullsItemsFrom is false when no producer is set.
/// </summary>
public struct ProducerInfo
{
    public bool IsPrimary;
    public Producer Producer;
    public Recipe Recipe;

    public bool PullsItemsFrom(InventoryBase inventory)
    {
        return Producer != null && Producer.GetPullInventory() == inventory;
    }
}
