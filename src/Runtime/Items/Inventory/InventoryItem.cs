using System;

/// <summary>An amount of an item with its per-instance stats: an inventory slot, a recipe input or output.</summary>
[Serializable]
public struct InventoryItem
{
    public static readonly InventoryItem Null = default;

    public ItemDefinition Item;
    public int Amount;
    public PropertySetReader Stats;

    public InventoryItem(ItemDefinition item, int amount) : this(item, amount, PropertySetReader.EmptySet) { }

    public InventoryItem(ItemDefinition item, int amount, PropertySetReader stats)
    {
        Item = item;
        Amount = amount;
        Stats = stats;
    }

    public bool IsValid => Item != null && Amount > 0;

    /// <summary>Same item with the same stats: the two stack together.</summary>
    public bool IsCompatible(ItemDefinition item, PropertySetReader stats) => Item == item && Stats.Matches(stats);

    public bool IsCompatible(InventoryItem other) => IsCompatible(other.Item, other.Stats);

    public override string ToString() => Item != null ? $"{Amount}x {Item.name}" : "Empty";
}
