/*
 * Shows the item assigned to one toolbar slot and lets the player rearrange slots with the
 * pointer. The slot index comes from the object's sibling position and is used to read the shared
 * toolbar config. Each LateUpdate mirrors into the toggle, icon, text colour and tooltip whether
 * that item is the active tool and usable, and draws a progress bar from the matching inventory
 * slot. Drag handlers float the icon and reset it when the drag ends or the object is disabled;
 * drops assign a tool or swap slots; clicks clear slots or toggle the active tool.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

public class ToolbarItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IPointerDownHandler, IPointerClickHandler, ITextPreProcessingNotify
{
    [SerializeField, NotNull] private GameObject[] m_extraItems = EmptyArray<GameObject>.Value;
    [SerializeField, NotNull] private ToolbarUi m_toolbar;
    [SerializeField, NotNull] private Toggle m_toggle;
    [SerializeField, NotNull] private Image m_icon;
    [SerializeField, NotNull] private Canvas m_iconCanvas;
    [SerializeField, NotNull] private TextMeshProUGUI m_text;
    [SerializeField, NotNull] private RichTextStyles m_styles;
    [SerializeField, NotNull] private TooltipText m_tooltip;
    [SerializeField, NotNull] private Image m_bar;
    [SerializeField] private Color m_disabledColor = Color.white;
    [SerializeField] private bool m_clickToActivate = true;

    private Vector2 m_pointerDownOffset;
    /// <summary>
    /// Stays -1 until Awake assigns the sibling index.
    /// </summary>
    private int m_slotIndex = -1;
    /// <summary>
    /// Starts true so the first LateUpdate writes the key-binding label; Notify sets it again
    /// later.
    /// </summary>
    private bool m_bindingDirty;

    public int ToolIndex => m_slotIndex;
    public ItemDefinition Item { get => Config.Slots.At(m_slotIndex, null); set => Config.SetSlot(m_slotIndex, value); }
    public Tools Tools => m_toolbar.ToolbarInput.Tools;
    public ToolbarConfig Config => m_toolbar.ToolbarInput.Config;

    private void Awake()
    {
        // Reordering children in the hierarchy changes which config slot this widget shows.
        m_slotIndex = transform.GetSiblingIndex();
        m_bindingDirty = true;
        // A count of 0 hides every extra item, because i < -1 is false for each index.
        SetExtraItems(0);
    }

    private void OnEnable()
    {
        TextPreProcessing.AddNotify(this);
    }

    private void OnDisable()
    {
        // Checked first because ResetDrag dereferences both the icon and its canvas.
        if (m_iconCanvas != null && m_icon != null)
        {
            ResetDrag();
        }

        TextPreProcessing.RemoveNotify(this);
    }

    private void LateUpdate()
    {
        if (m_toolbar.ToolbarInput != null)
        {
            var tool = Item;
            m_toggle.isOn = tool != null && Tools.ActiveToolItem == tool;
            m_icon.enabled = tool != null;
            m_icon.sprite = tool != null ? tool.Icon : null;
            m_icon.DisableSpriteOptimizations();
            // Computed once per frame and used for the text colour, icon colour and toggle
            // interactability.
            bool isToolUseable = Tools.CanUseTool(tool as ToolItemDefinition);

            // The binding label is rebuilt only when flagged, not every frame.
            if (m_bindingDirty)
            {
                m_bindingDirty = false;
                SetKeyBind(m_toolbar.ToolbarInput, m_slotIndex, m_text);
            }
            m_text.color = isToolUseable ? Color.white : m_disabledColor;
            m_icon.color = isToolUseable ? Color.white : m_disabledColor;
            m_toggle.interactable = isToolUseable;
            m_tooltip.SetText(tool != null ? tool.FormatTooltip(m_styles) : string.Empty);

            RefreshStats(Item);
        }
    }

    private void RefreshStats(ItemDefinition tool)
    {
        if (Tools.Inventory is Inventory inventory && inventory.TryFindSlot(tool, 0, out int slotIndex))
        {
            var inventorySlot = inventory.GetSlot(slotIndex);
            // Falls back to 1 when the slot has no item or its amount is zero.
            float breakProgress = inventorySlot.Item != null && inventorySlot.Amount > 0 ? inventorySlot.GetPrimaryStat().PropertyValue.GetValueOrDefault<float>(PropertyType.Float, 1f) : 1f;
            // The bar shows only strictly between 0 and 1; for example, 0.4 scales it to 0.4 width
            // and lerps its colour 40% from red toward green, while 1 hides it.
            m_bar.gameObject.SetActive(breakProgress > 0 && breakProgress < 1);
            m_bar.enabled = breakProgress > 0 && breakProgress < 1;
            m_bar.transform.SetScaleX(breakProgress);
            m_bar.color = Color.Lerp(Color.red, Color.green, breakProgress);
        }
        else
        {
            m_bar.enabled = false;
        }
    }

    private static void SetKeyBind(ToolbarInput toolInput, int slotIndex, TextMeshProUGUI outputText)
    {
        var action = toolInput.SlotInputActions.At(slotIndex, null);
        var binding = InputBindingTextPreprocessor.ShortInput.GetBinding(action.action);
        outputText.text = binding.Count > 0 ? binding.Text : string.Empty;
    }

    private void SetExtraItems(int totalItemCount)
    {
        for (int i = 0; i < m_extraItems.Length; i++)
        {
            // With a total count of 3, extras 0 and 1 are shown and the rest are hidden.
            m_extraItems[i].SetActive(i < totalItemCount - 1);
        }
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        // Stores where the press landed relative to the icon so OnDrag can keep that grab point
        // under the pointer.
        m_pointerDownOffset = eventData.position - new Vector2(m_icon.transform.position.x, m_icon.transform.position.y);
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        // Lets the icon's canvas use its own sorting order while it follows the pointer.
        m_iconCanvas.overrideSorting = true;
        m_icon.transform.position = eventData.position;
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        m_icon.transform.position = eventData.position - m_pointerDownOffset;
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        ResetDrag();
    }

    private void ResetDrag()
    {
        m_iconCanvas.overrideSorting = false;
        // Returns the icon to the centre of its slot.
        m_icon.transform.localPosition = Vector3.zero;
    }

    void IDropHandler.OnDrop(PointerEventData eventData)
    {
        // An item dragged from an inventory slot is accepted only if it is a ToolItemDefinition;
        // any other drag is checked as a toolbar slot.
        if (eventData.pointerDrag.TryGetComponent(out InventorySlotUiInteraction slot) && slot.Slot.TryGetSlot(out var item) && item.Item is ToolItemDefinition tool)
        {
            Item = tool;
        }
        else if (eventData.pointerDrag.TryGetComponent(out ToolbarItem item1))
        {
            // Swap slots
            var tmp = item1.Item;
            // Both writes go through Config.SetSlot, so the held value must be read before the
            // first assignment.
            item1.Item = Item;
            Item = tmp;
        }
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right || eventData.button == PointerEventData.InputButton.Middle)
        {
            var config = Config;
            int startIndex = m_slotIndex;
            int endIndex = startIndex + 1;
            // A middle click, or a right click with Shift held, clears from this slot to the end;
            // for example, slot 2 of 8 clears slots 2 through 7. A plain right click clears only
            // this slot.
            if (eventData.button == PointerEventData.InputButton.Middle || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                endIndex = config.Slots.Count;
            }
            for (int i = startIndex; i < endIndex; i++)
            {
                config.SetSlot(i, null);
            }
        }
        else if (eventData.button == PointerEventData.InputButton.Left && m_clickToActivate)
        {
            var tool = Config.Slots.At(m_slotIndex, null) as ToolItemDefinition;
            // Clicking the slot that holds the active tool passes null and deactivates it;
            // otherwise this slot's tool becomes active.
            m_toolbar.ToolbarInput.SetTool(m_toolbar.ToolbarInput.Tools.ActiveToolItem != tool ? tool : null);
        }
    }

    void ITextPreProcessingNotify.Notify()
    {
        // Only flags the label; LateUpdate rebuilds it on the next frame.
        m_bindingDirty = true;
    }
}
