/*
 * Trashes an inventory slot dropped onto this object by passing the dragged slot's inventory,
 * index and slot to InventoryControl.Trash.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InventoryTrashUi : MonoBehaviour, IDropHandler, IEventSystemHandler
{
	void IDropHandler.OnDrop(PointerEventData eventData)
	{
		if (eventData.pointerDrag.TryGetComponent<InventorySlotUiInteraction>(out var dragged) && dragged.Slot.TryGetSlot(out var slot))
		{
			InventoryControl.Trash(dragged.Slot.Inventory.Inventory, dragged.Slot.SlotIndex, slot);
		}
	}
}
