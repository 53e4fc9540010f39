/// <summary>
/// Read-only bundle of an inventory item with the view and slot index showing it.
/// </summary>
public struct InventorySlotUiData
{
	public readonly InventoryItem Item;

	public readonly IInventoryView View;

	public readonly int SlotIndex;

	public InventorySlotUiData(IInventoryView view, int slotIndex, InventoryItem item)
	{
		Item = item;
		View = view;
		SlotIndex = slotIndex;
	}
}
