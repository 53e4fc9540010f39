/// <summary>
/// Builds a list of items to produce that holds at most one entry per item. Appending an item that
/// is already present removes it, adds to its totals and re-adds it at the end. The most recently
/// appended item is therefore last, and ItemsReversed yields the newest first.
/// </summary>
public struct ProductionList : IClearable
{
    public readonly ArrayReverseEnumerator<ItemToProduce> ItemsReversed => m_itemsToProduce.ReverseReader();

    public ProductionList(int capacity)
    {
        m_producers = default;
        m_itemsToProduce = new ArrayList<ItemToProduce>(capacity);
    }

    public ref ItemToProduce AppendProductionItem(InventoryBase cargo, InventoryBase inventories, ItemDefinition item, ref int missingAmount, int totalAmount)
    {
        return ref AppendProductionItemInternal(cargo, inventories, item, null, ref missingAmount, totalAmount);
    }

    public ref ItemToProduce AppendProductionRecipe(Recipe recipe, int totalAmount = 1)
    {
        var output = recipe.Output;
        // Both values start as output amount times runs; an output of 2 over 3 runs gives 6.
        var missingAmount = output.Amount * totalAmount;
        var totalOutputAmount = output.Amount * totalAmount;
        AppendProductionItemInternal(null, null, output.Item, recipe, ref missingAmount, totalOutputAmount);
        return ref m_itemsToProduce[^1];
    }

    private ref ItemToProduce AppendProductionItemInternal(InventoryBase cargo, InventoryBase inventories, ItemDefinition item, Recipe recipe, ref int missingAmount, int totalAmount)
    {
        if (TryRemoveItem(item, out var production) == false)
        {
            // New entries capture whatever producer set Temporary last assigned, or the default
            // after Clear.
            production = ItemToProduce.CreateNew(item, cargo, inventories, m_producers, recipe);
        }

        production.TotalCount += totalAmount;
        // The caller's missing amount is replaced by what SubtractItems returns for this entry.
        missingAmount = production.SubtractItems(missingAmount);
        m_itemsToProduce.Add(production);
        return ref m_itemsToProduce[^1];
    }

    private bool TryRemoveItem(ItemDefinition item, out ItemToProduce production)
    {
        for (int i = 0; i < m_itemsToProduce.Count; i++)
        {
            if (m_itemsToProduce[i].Item == item)
            {
                production = m_itemsToProduce[i];
                // Removing the entry here is what lets the caller re-add the merged entry at the
                // end.
                m_itemsToProduce.RemoveAt(i);
                return true;
            }
        }

        production = default;
        return false;
    }

    public ClearableExtensions.ClearableToken<ProductionList> Temporary(HashSetReader<Producer> producers)
    {
        m_producers = producers;
        return this.Temporary();
    }

    public void Clear()
    {
        m_itemsToProduce.Clear();
        m_producers = default;
    }

    private ArrayList<ItemToProduce> m_itemsToProduce;
    private HashSetReader<Producer> m_producers;
}
