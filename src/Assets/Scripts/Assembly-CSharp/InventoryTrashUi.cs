using UnityEngine;
using UnityEngine.EventSystems;

public class InventoryTrashUi : MonoBehaviour, IDropHandler, IEventSystemHandler
{
	void IDropHandler.OnDrop(PointerEventData eventData)
	{
		if (eventData.pointerDrag.TryGetComponent<InventorySlotUiInteraction>(out var component) && component.Slot.TryGetSlot(out var slot))
		{
			InventoryControl.Trash(component.Slot.Inventory.Inventory, component.Slot.SlotIndex, slot);
		}
	}
}
