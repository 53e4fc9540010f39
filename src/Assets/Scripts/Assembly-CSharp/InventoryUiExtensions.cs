/*
 * Reads display data for an inventory from components found through it, and fills slot collections
 * for the inventory UI. Each getter first tries an InventoryUiData. For title, tooltip, icon and
 * background it then falls back to the ItemObject's item, and otherwise returns null. Callers pass
 * their own fields by ref, so repeated calls can reuse what was found. The collection helpers add
 * one InventorySlotUiData per index from 0 to count-1, so the slot count, not the item count,
 * decides how many elements appear.
 */
using UnityEngine;

public static class InventoryUiExtensions
{
	public static string GetTitle(this InventorySlotsBase inventory, ref InventoryUiData inventoryUiData, ref ItemObject itemObject)
	{
		if (inventory.TryCacheComponentSafe(ref inventoryUiData))
		{
			return inventoryUiData.Title;
		}
		if (inventory.TryCacheComponentSafe(ref itemObject))
		{
			return itemObject.Item.Name;
		}
		return null;
	}

	public static string GetTabName(this InventorySlotsBase inventory, ref InventoryUiData inventoryUiData)
	{
		if (inventory.TryCacheComponentSafe(ref inventoryUiData))
		{
			// Tab names have no item fallback; the null result is what makes
			// InventoryTabDynamicName show its default title.
			return inventoryUiData.ShortName;
		}
		return null;
	}

	public static string GetTooltip(this InventorySlotsBase inventory, ref InventoryUiData inventoryUiData, ref ItemObject itemObject)
	{
		if (inventory.TryCacheComponentSafe(ref inventoryUiData))
		{
			return inventoryUiData.Description;
		}
		if (inventory.TryCacheComponentSafe(ref itemObject))
		{
			return itemObject.Item.Description;
		}
		return null;
	}

	public static Sprite GetIcon(this InventorySlotsBase inventory, ref InventoryUiData inventoryUiData, ref ItemObject itemObject)
	{
		if (inventory.TryCacheComponentSafe(ref inventoryUiData))
		{
			return inventoryUiData.TitleIcon;
		}
		if (inventory.TryCacheComponentSafe(ref itemObject))
		{
			return itemObject.Item.Icon;
		}
		return null;
	}

	public static Sprite GetBackground(this InventorySlotsBase inventory, ref InventoryUiData inventoryUiData, ref ItemObject itemObject)
	{
		if (inventory.TryCacheComponentSafe(ref inventoryUiData))
		{
			return inventoryUiData.BackgroundOverlay;
		}
		// The item fallback reuses the item's icon as the background.
		if (inventory.TryCacheComponentSafe(ref itemObject))
		{
			return itemObject.Item.Icon;
		}
		return null;
	}

	public static string GetHold(this InventorySlotsBase inventory, ref InventoryUiData inventoryUiData)
	{
		if (inventory.TryCacheComponentSafe(ref inventoryUiData))
		{
			return inventoryUiData.Hold;
		}
		return null;
	}

	public static int GetColumnCount(this InventorySlotsBase inventory, ref InventoryUiData inventoryUiData)
	{
		if (inventory.TryCacheComponentSafe(ref inventoryUiData))
		{
			return inventoryUiData.ColumnCount;
		}
		// -1 stands for no InventoryUiData found, as opposed to a configured column count.
		return -1;
	}
}

public static class InventorySlotCollectionExtensions
{
	/// <summary>Adds a slot element for each of the first count slots (empty ones past the items).</summary>
	public static void AddItems<TElement>(this ItemCollection<InventorySlotUiData, TElement> collection, IInventoryView view, int count, InventoryItem[] items) where TElement : ItemElement<InventorySlotUiData>
	{
		for (int i = 0; i < count; i++)
			collection.Add(new InventorySlotUiData(view, i, items.At(i)));
	}

	/// <summary>Adds a slot element showing one of each item, empty ones past the items.</summary>
	public static void AddItemDefinitions<TElement>(this ItemCollection<InventorySlotUiData, TElement> collection, IInventoryView view, int count, IReadOnlyList<ItemDefinition> items) where TElement : ItemElement<InventorySlotUiData>
	{
		for (int i = 0; i < count; i++)
		{
			// Indices past the list and null entries both give a default InventoryItem. For
			// example, count 4 with two definitions yields two slots of amount 1 and two default
			// ones.
			var item = i < items.Count ? items[i] : null;
			collection.Add(new InventorySlotUiData(view, i, item != null ? new InventoryItem(item, 1) : default));
		}
	}
}
