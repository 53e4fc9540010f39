/// <summary>
/// Saved form of an inventory slot that converts implicitly to and from InventoryItem; both
/// directions clone the stats instead of passing the same stats object through.
/// </summary>
public struct DataInventorySlot
{
    public ItemDefinition Item;

    public int Amount;

    public PropertySet Stats;

    public static implicit operator DataInventorySlot(InventoryItem item)
    {
        DataInventorySlot result;
        result.Item = item.Item;
        result.Amount = item.Amount;
        result.Stats = item.Stats.Clone();
        return result;
    }

    public static implicit operator InventoryItem(DataInventorySlot slot)
    {
        return new InventoryItem(slot.Item, slot.Amount, (PropertySetReader)new PropertySetReader(slot.Stats).Clone());
    }
}
