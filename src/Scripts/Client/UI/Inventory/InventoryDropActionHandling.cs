using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

/// <summary>
///     Handling for the "Drop" action (key press) on the <see cref="InventoryDropUi"/> UI element.
/// </summary>
public class InventoryDropActionHandling : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private InputActionReference m_dropAction;

    private void Update()
    {
        if (m_dropAction.action.triggered &&
            EventSystem.current.currentSelectedGameObject.TryGetComponentSafe(out InventorySlotUiInteraction slotUi) &&
            slotUi.Slot.TryGetSlot(out InventoryItem slot))
        {
            InventoryDropUi.Drop(slotUi.Slot.Inventory.Inventory, slotUi.Slot.SlotIndex, slot);
        }
    }
}
