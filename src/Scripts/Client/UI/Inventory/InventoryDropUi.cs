/*
 * Turns a dragged inventory slot dropped on this element into an item drop through
 * InventoryControl.Drop, or clears a dragged toolbar item. A static flag shared by every instance
 * tells each drop whether to reuse a dropped box. The flag resets when any instance is enabled and
 * turns on after each drop. It also turns on when a newly spawned drop container is opened
 * automatically because the UI has no context object.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;


public class InventoryDropUi : MonoBehaviour, IDropHandler
{
    private static bool m_reuseBox;

    [SerializeField]
    private UiContext m_uiContext;

    private Action<NetworkIdentity> m_onDroppedItemSpawned;


    private void Awake()
    {
        // Cached once so the same delegate instance is added in OnEnable and removed in OnDisable.
        m_onDroppedItemSpawned = OnDroppedItemSpawned;
    }

    private void OnEnable()
    {
        // Enabling any instance resets the shared flag, so the first drop afterwards is made
        // without reuse.
        m_reuseBox = false;
        InventoryControlResponse.OnDropInventorySpawned += m_onDroppedItemSpawned;
    }

    private void OnDisable()
    {
        InventoryControlResponse.OnDropInventorySpawned -= m_onDroppedItemSpawned;
    }

    private void OnDroppedItemSpawned(NetworkIdentity obj)
    {
        // open box right away after it spawns if we just opened empty ui window
        if (m_uiContext != null && m_uiContext.Context == null && m_uiContext.User.TryGetComponentSafe(out User user))
        {
            // The spawned object is opened only when the user is not already using something and
            // it has ActiveUsers.
            if (user.UseObject.IsNull && obj.TryGetComponentSafe(out ActiveUsers activeUsers))
            {
                user.Use(activeUsers);
                m_reuseBox = true;
            }
        }
    }

    void IDropHandler.OnDrop(PointerEventData eventData)
    {
        if (eventData.pointerDrag.TryGetComponent(out InventorySlotUiInteraction slot) &&
            slot.Slot.TryGetSlot(out InventoryItem item))
        {
            Drop(slot.Slot.Inventory.Inventory, slot.Slot.SlotIndex, item);
        }
        else if (eventData.pointerDrag.TryGetComponent(out ToolbarItem toolbarItem))
        {
            // Dropping a toolbar entry here only unassigns it from the toolbar.
            toolbarItem.Item = null;
        }
    }

    public static void Drop(InventoryBase inventory, int slotIndex, InventoryItem slot)
    {
        InventoryControl.Drop(inventory, slotIndex, slot, m_reuseBox);
        // Every later drop passes true until some instance's OnEnable resets the flag.
        m_reuseBox = true;
    }
}
