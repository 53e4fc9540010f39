/*
 * Orders inventory entries with empty ones last, then by item Order, then by category SortOrder,
 * and finally by item name. It is used as a single shared instance because the constructor is
 * private.
 */
using System.Collections.Generic;

namespace Dorvoria
{
	public class InventoryItemComparer : IComparer<InventoryItem>
	{
		public static readonly InventoryItemComparer Instance = new InventoryItemComparer();
		private InventoryItemComparer()
		{
		}
		public int Compare(InventoryItem x, InventoryItem y)
		{
			if(x.Item == null)
			{
				return y.Item == null ? 0 : 1;
			}
			if(y.Item == null)
			{
				return -1;
			}
			int sortingIndexResult = x.Item.Order.CompareTo(y.Item.Order);
			if(sortingIndexResult != 0)
			{
				return sortingIndexResult;
			}
			int categoryResult = x.Item.Category.SortOrder.CompareTo(y.Item.Category.SortOrder);
			if(categoryResult != 0)
			{
				return categoryResult;
			}
			return x.Item.name.CompareTo(y.Item.name);
		}
	}
}
