/*
 * Orders inventory entries for sorting. Entries without an item definition go last. Other items
 * sort by their category's SortOrder, with an uncategorized item counted as int.MaxValue, and
 * AssetId breaks ties. The constructor is private, so callers use the shared Instance.
 */
using System.Collections.Generic;

public class InventoryItemCategoryOrderComparer : IComparer<InventoryItem>
{
    public static readonly InventoryItemCategoryOrderComparer Instance = new InventoryItemCategoryOrderComparer();

    private InventoryItemCategoryOrderComparer()
    {
    }

    public int Compare(InventoryItem x, InventoryItem y)
    {
        ItemDefinition itemX = x.Item;
        ItemDefinition itemY = y.Item;
        if (itemX == null)
        {
            if (itemY == null)
            {
                return 0;
            }
            return 1;
        }
        if (itemY == null)
        {
            return -1;
        }
        // Example: SortOrder 3 against a missing category compares 3 with int.MaxValue, so the
        // categorized item sorts first.
        int catSortIndexX = (itemX.Category != null) ? itemX.Category.SortOrder : int.MaxValue;
        int catSortIndexY = (itemY.Category != null) ? itemY.Category.SortOrder : int.MaxValue;
        int catCompare = catSortIndexX.CompareTo(catSortIndexY);
        if (catCompare == 0)
        {
            return itemX.AssetId.CompareTo(itemY.AssetId);
        }
        return catCompare;
    }
}
