/*
 * Context menu for an inventory slot. Show records the slot, sets the amount and toolbar-slot
 * steppers, turns on only the options that apply, and links those options into a vertical
 * navigation chain. Later actions (move, drop, restack, toolbar assignment) work on that
 * remembered slot through m_lastSlot, so they assume Show has run. Menu item buttons and input
 * bindings call the public methods.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InventoryContextMenu : MonoBehaviour
{
    [SerializeField]
    private Vector2 m_showAnchor = new Vector2(1f, 0f);

    [SerializeField]
    private Vector2 m_showOffset = new Vector2(-10f, 10f);

    /// <summary>
    /// All options, in the order used for the up and down navigation chain Show builds.
    /// </summary>
    [NotNull]
    [SerializeField]
    [Tooltip("All menu items")]
    private Selectable[] m_menuItems = EmptyArray<Selectable>.Value;

    [NotNull]
    [SerializeField]
    [Tooltip("Options which require active item")]
    private Selectable[] m_requiresItem = EmptyArray<Selectable>.Value;

    [NotNull]
    [SerializeField]
    [Tooltip("Options which require both tabs")]
    private Selectable[] m_requiresBothTabs = EmptyArray<Selectable>.Value;

    [NotNull]
    [SerializeField]
    private ContextMenuUi m_menu;

    [NotNull]
    [SerializeField]
    private InventoryControlUi m_leftPanel;

    [NotNull]
    [SerializeField]
    private InventoryControlUi m_rightPanel;

    [NotNull]
    [SerializeField]
    [FormerlySerializedAs("m_amountText")]
    private TMP_Text m_moveAmountText;

    [NotNull]
    [SerializeField]
    [FormerlySerializedAs("m_less")]
    private Selectable m_moveLess;

    [NotNull]
    [SerializeField]
    [FormerlySerializedAs("m_more")]
    private Selectable m_moveMore;

    [NotNull]
    [SerializeField]
    private TMP_Text m_dropAmountText;

    [NotNull]
    [SerializeField]
    private Selectable m_dropLess;

    [NotNull]
    [SerializeField]
    private Selectable m_dropMore;

    [NotNull]
    [SerializeField]
    private TMP_Text m_toolbarSlotText;

    [NotNull]
    [SerializeField]
    private Selectable m_toolbarSlotLess;

    [NotNull]
    [SerializeField]
    private Selectable m_toolbarSlotMore;

    [NotNull]
    [SerializeField]
    private InventoryOnlinePanelTab m_onlineInventory;

    [NotNull]
    [SerializeField]
    private Selectable m_menuItemInventoryViewSwitch;

    /// <summary>
    /// Filled through TryCacheComponentSafe from the local player and reused on later calls.
    /// </summary>
    private ToolbarInput m_toolInput;
    private InventorySlotUiInteraction m_lastSlot;
    /// <summary>
    /// Reset to 1 on each Show; the stepper keeps it between 1 and the stack amount.
    /// </summary>
    private int m_moveAmount;
    /// <summary>
    /// Starts at the full stack amount on each Show.
    /// </summary>
    private int m_dropAmount;
    /// <summary>
    /// Zero-based; shown to the player one higher.
    /// </summary>
    private int m_toolbarSlot;

    private void OnDisable()
    {
        m_menu.gameObject.SetActive(false);
    }

    public void ShowOnSelection()
    {
        // A selected slot opens the menu for that slot. Otherwise an interactable Button inside
        // this menu is clicked, so the same input both opens the menu and confirms an option.
        if (EventSystem.current.currentSelectedGameObject.TryGetComponentSafe(out InventorySlotUiInteraction slot))
        {
            Show(slot);
        }
        else if (EventSystem.current.currentSelectedGameObject.TryGetComponentSafe(out Button button) && button.IsInteractable() && button.transform.IsChildOf(transform))
        {
            button.onClick.Invoke();
        }
    }

    public void IncrementMoveAmount(bool isRepeat)
    {
        // A single press passes wrap true; a held repeat passes false, so holding stops at the
        // Clamp bounds instead of passing them.
        AddMoveAmount(1, !isRepeat);
    }

    public void DecrementMoveAmount(bool isRepeat)
    {
        AddMoveAmount(-1, !isRepeat);
    }

    public void AddMoveAmount(int amount, bool wrap)
    {
        if (m_lastSlot.Slot.TryGetSlot(out var item))
        {
            // Bounds are 1 and the stack amount, for example 1 to 12 for a stack of 12. With an
            // empty slot nothing changes.
            m_moveAmount = wrap ? MathUtil.Wrap(m_moveAmount + amount, 1, item.Amount) : Mathf.Clamp(m_moveAmount + amount, 1, item.Amount);
            UpdateMoveAmountDisplay(true);
        }
    }

    public void IncrementDropAmount(bool isRepeat)
    {
        AddDropAmount(1, !isRepeat);
    }

    public void DecrementDropAmount(bool isRepeat)
    {
        AddDropAmount(-1, !isRepeat);
    }

    public void AddDropAmount(int amount, bool wrap)
    {
        if (m_lastSlot.Slot.TryGetSlot(out var item))
        {
            m_dropAmount = wrap ? MathUtil.Wrap(m_dropAmount + amount, 1, item.Amount) : Mathf.Clamp(m_dropAmount + amount, 1, item.Amount);
            UpdateDropAmountDisplay(true);
        }
    }

    public void IncrementToolbarSlot(bool isRepeat)
    {
        AddToolbarSlot(1, !isRepeat);
    }

    public void DecrementToolbarSlot(bool isRepeat)
    {
        AddToolbarSlot(-1, !isRepeat);
    }

    public void AddToolbarSlot(int amount, bool wrap)
    {
        if (Player.Local.TryCacheComponentSafe(ref m_toolInput))
        {
            int slots = m_toolInput.Config.Slots.Count;

            // Range is 0 to slots - 1; for a 10-slot toolbar that is 0 to 9, displayed as 1 to 10.
            m_toolbarSlot = wrap ? MathUtil.Wrap(m_toolbarSlot + amount, 0, slots - 1) : Mathf.Clamp(m_toolbarSlot + amount, 0, slots - 1);
            UpdateToolbarSlotDisplay(true);
        }
    }

    private void UpdateMoveAmountDisplay(bool interactable)
    {
        m_moveAmountText.SetTextValue(m_moveAmount);
        m_moveLess.interactable = interactable && m_moveAmount > 1;
        // The "more" button stays on for an empty slot, since there is no stack size to compare
        // against.
        m_moveMore.interactable = interactable && (!m_lastSlot.Slot.TryGetSlot(out var item) || m_moveAmount < item.Amount);
    }

    private void UpdateDropAmountDisplay(bool interactable)
    {
        m_dropAmountText.SetTextValue(m_dropAmount);
        m_dropLess.interactable = interactable && m_dropAmount > 1;
        m_dropMore.interactable = interactable && (!m_lastSlot.Slot.TryGetSlot(out var item) || m_dropAmount < item.Amount);
    }

    private void UpdateToolbarSlotDisplay(bool interactable)
    {
        // The +1 turns the zero-based index into the number the player sees.
        m_toolbarSlotText.SetTextValue(m_toolbarSlot + 1);
        m_toolbarSlotLess.interactable = interactable;
        m_toolbarSlotMore.interactable = interactable;
    }

    public void MoveAmount()
    {
        m_lastSlot.PerformAction(m_moveAmount, false);
    }

    public void DropOne()
    {
        if (m_lastSlot.Slot.TryGetSlot(out var item))
        {
            // The item is passed with amount 1, so only one unit is dropped from this slot index.
            item.Amount = 1;
            InventoryDropUi.Drop(m_lastSlot.Slot.Inventory.Inventory, m_lastSlot.Slot.SlotIndex, item);
        }
    }

    public void DropAmount()
    {
        if (m_lastSlot.Slot.TryGetSlot(out var item))
        {
            item.Amount = m_dropAmount;
            InventoryDropUi.Drop(m_lastSlot.Slot.Inventory.Inventory, m_lastSlot.Slot.SlotIndex, item);
        }
    }

    public void DropItem()
    {
        if (m_lastSlot.Slot.TryGetSlot(out var item))
        {
            InventoryDropUi.Drop(m_lastSlot.Slot.Inventory.Inventory, m_lastSlot.Slot.SlotIndex, item);
        }
    }

    public void Restack()
    {
        // Finds the control panel above the last slot, so it acts on whichever side that slot
        // belongs to.
        if (m_lastSlot.gameObject.TryGetComponentInParent(out InventoryControlUi controls))
        {
            controls.Restack();
        }
    }

    public void MoveAll()
    {
        if (m_lastSlot.gameObject.TryGetComponentInParent(out InventoryControlUi controls))
        {
            controls.MoveAll();
        }
    }

    public void MoveAllRight()
    {
        // MoveAll runs on the left panel, so its contents move right; MoveAllLeft does the same
        // with the right panel.
        m_leftPanel.MoveAll();
    }

    public void MoveAllLeft()
    {
        m_rightPanel.MoveAll();
    }

    public void SelectLastSlot()
    {
        // Selection only moves back when both the menu and the slot are still active.
        if (isActiveAndEnabled && m_lastSlot != null && m_lastSlot.isActiveAndEnabled)
        {
            EventSystem.current.SetSelectedGameObject(m_lastSlot.gameObject);
        }
    }

    public void ClearToolbar()
    {
        if (Player.Local.TryCacheComponentSafe(ref m_toolInput))
        {
            for (int i = 0; i < m_toolInput.Config.Slots.Count; i++)
                m_toolInput.Config.SetSlot(i, null);

            if (m_lastSlot != null)
                m_lastSlot.ShowToolbarBriefly();
        }
    }

    public void SetToToolbar()
    {
        if (m_lastSlot != null && Player.Local.TryCacheComponentSafe(ref m_toolInput))
        {
            // An empty slot also passes, so the chosen toolbar slot takes the empty slot's value;
            // an occupied slot must hold a ToolItemDefinition.
            if (!m_lastSlot.Slot.TryGetSlot(out var item) || item.Item is ToolItemDefinition)
                m_toolInput.Config.SetSlot(m_toolbarSlot, item.Item);

            m_lastSlot.ShowToolbarBriefly();
        }
    }

    public void Show(InventorySlotUiInteraction slot)
    {
        m_lastSlot = slot;
        m_moveAmount = 1;

        Bounds bounds = slot.transform is RectTransform rectTransform ? rectTransform.GetLocalBounds() : new Bounds(Vector3.zero, Vector3.zero);
        // Works in the slot's local space: min plus size scaled by the anchor, plus the offset.
        // With bounds min (-50,-20), size (100,40), anchor (1,0) and offset (-10,10), the result
        // is (50,-20) + (-10,10) = (40,-10), near the bottom-right corner.
        Vector3 showPosition = bounds.min + Vector3.Scale(bounds.size, new Vector3(m_showAnchor.x, m_showAnchor.y)) + new Vector3(m_showOffset.x, m_showOffset.y);

        bool slotOccupied = slot.Slot.TryGetSlot(out var item);
        // Options that need both tabs are allowed only when each panel has a tab with at least one
        // inventory.
        bool bothTabsActive = (m_leftPanel.Tab != null && m_leftPanel.Tab.InventoryCount > 0) && (m_rightPanel.Tab != null && m_rightPanel.Tab.InventoryCount > 0);
        // Set before UpdateDropAmountDisplay so the drop stepper starts at the full stack.
        m_dropAmount = item.Amount;
        UpdateMoveAmountDisplay(slotOccupied && bothTabsActive);
        UpdateDropAmountDisplay(slotOccupied);
        // The toolbar stepper is on for empty slots and tool items only, matching the check in
        // SetToToolbar.
        UpdateToolbarSlotDisplay(!slotOccupied || item.Item is ToolItemDefinition);

        Selectable firstItem = null;
        Selectable lastItem = null;

        foreach (Selectable sel in m_menuItems)
        {
            // An option is shown when the slot is occupied or it does not need an item, when both
            // tabs are active or it does not need them, and, for the inventory-view switch, when
            // the online upgrade is installed.
            if ((slotOccupied || !ArrayHelper.Contains(m_requiresItem, sel)) &&
                (bothTabsActive || !ArrayHelper.Contains(m_requiresBothTabs, sel)) &&
                (sel != m_menuItemInventoryViewSwitch || m_onlineInventory.UpgradeInstalled))
            {
                var nav = sel.navigation;
                // Each shown option points up to the one before it. Its down link is cleared here
                // and filled in when the next shown option is reached, so hidden options are
                // skipped in the chain.
                nav.selectOnUp = lastItem;
                nav.selectOnDown = null;
                sel.navigation = nav;

                if (lastItem != null)
                {
                    var lastNav = lastItem.navigation;
                    lastNav.selectOnDown = sel;
                    lastItem.navigation = lastNav;
                }
                else
                {
                    firstItem = sel;
                }

                lastItem = sel;
                sel.interactable = true;
            }
            else
            {
                sel.interactable = false;
            }
        }

        // If no option qualifies, the menu is not positioned or shown, although the slot and
        // amounts have already been updated.
        if (firstItem)
        {
            // Converts the local anchor point into world space through the slot's transform.
            transform.position = slot.transform.TransformPoint(showPosition);
            m_menu.Show();
            EventSystem.current.SetSelectedGameObject(firstItem.gameObject);
        }
    }
}
