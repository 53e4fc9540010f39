/*
 * A hand computer toolbar slot that shows, drags and activates the app stored at its slot index in
 * the computer's config. Each LateUpdate pulls that slot's app and refreshes the icon, tint,
 * toggle and tooltip from the computer's runtime state. The key-bind label is rebuilt only when
 * flagged dirty, which happens on Awake and whenever text preprocessing notifies. Dragging lifts
 * the icon above other UI and moves it with the pointer. Dropping one slot on another swaps their
 * apps through the config.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class HandComputerToolbarItem : MonoBehaviour, IBeginDragHandler, IDragHandler,
    IEndDragHandler, IDropHandler, IPointerDownHandler, IPointerClickHandler, ITextPreProcessingNotify
{
    [SerializeField, NotNull]
    private HandComputerToolbarUi m_toolbar;
    [SerializeField, NotNull]
    private UnityEngine.UI.Toggle m_toggle;
    [SerializeField, NotNull]
    private Image m_icon;
    [SerializeField, NotNull]
    private Canvas m_iconCanvas;
    [SerializeField, NotNull]
    private TextMeshProUGUI m_text;
    [SerializeField]
    private Color m_disabledColor = Color.white;
    [SerializeField, NotNull]
    private RichTextStyles m_styles;
    [SerializeField]
    private bool m_clickToActivate = true;
    [SerializeField, NotNull]
    private TooltipText m_tooltip;

    private bool m_bindingDirty;

    private int m_slotIndex = -1;
    private Vector2 m_pointerDownOffset;

    public int SlotIndex => m_slotIndex;

    public ComputerAppItem Item
    {
        get => Config.Slots.At(m_slotIndex);
        set => Config.SetSlot(m_slotIndex, value);
    }

    public HandComputerConfig Config => m_toolbar.Computer.Config;

    private void Awake()
    {
        // The slot index is the item's position among its siblings, so reordering the children
        // changes which slot each item shows.
        m_slotIndex = transform.GetSiblingIndex();
        m_bindingDirty = true;
    }

    private void OnEnable()
    {
        TextPreProcessing.AddNotify(this);
    }

    private void OnDisable()
    {
        // ResetDrag touches both the canvas and the icon, so it runs only when both references are
        // present.
        if (m_iconCanvas != null && m_icon != null)
        {
            ResetDrag();
        }
        TextPreProcessing.RemoveNotify(this);
    }

    private void LateUpdate()
    {
        if (m_toolbar.Computer != null)
        {
            // The dirty flag is cleared only once input exists, so the label is retried every
            // frame until then.
            if (m_bindingDirty && m_toolbar.Input != null)
            {
                m_bindingDirty = false;
                SetKeyBind(m_toolbar.Input, m_slotIndex, m_text);
            }

            ComputerAppItem app = m_toolbar.Computer.Config != null ? m_toolbar.Computer.Config.Slots.At(m_slotIndex) : null;
            // The icon is shown only when the runtime reports a state for the app. The same call
            // supplies the toggle state and the interactable flag used for tinting.
            m_icon.enabled = m_toolbar.Computer.Runtime.TryGetState(app, out bool toggleOn, out bool interactable);
            m_icon.sprite = app != null ? app.Icon : null;
            m_icon.DisableSpriteOptimizations();
            m_text.color = interactable ? Color.white : m_disabledColor;
            m_icon.color = interactable ? Color.white : m_disabledColor;
            m_toggle.interactable = interactable;
            m_toggle.isOn = toggleOn;
            m_tooltip.SetText(app != null ? app.FormatTooltip(m_styles) : string.Empty);
        }
    }

    private static void SetKeyBind(ToolbarInput toolInput, int slotIndex, TextMeshProUGUI outputText)
    {
        InputActionReference actionRef = toolInput.SlotInputActions.At(slotIndex);
        
        InputBindingTextPreprocessor.ActionInfo info = InputBindingTextPreprocessor.ShortInput.GetBinding(actionRef.action);
        // An action with no bindings gets an empty label.
        outputText.text = info.Count > 0 ? info.Text : string.Empty;
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        // This records the pointer's offset from the icon at press time, so OnDrag keeps the
        // grabbed point under the pointer.
        m_pointerDownOffset = eventData.position - new Vector2(m_icon.transform.position.x, m_icon.transform.position.y);
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        // Overriding sorting draws the dragged icon above neighbouring slots. ResetDrag undoes
        // this and returns the icon to its local origin.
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
        m_icon.transform.localPosition = Vector3.zero;
    }

    void IDropHandler.OnDrop(PointerEventData eventData)
    {
        // The two slots exchange apps. For example, if slot 0 holds A and slot 2 holds B, dragging
        // 0 onto 2 leaves B in 0 and A in 2.
        if (eventData.pointerDrag.TryGetComponent(out HandComputerToolbarItem source))
        {
            ComputerAppItem item = source.Item;
            source.Item = Item;
            Item = item;
        }
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left && m_clickToActivate)
        {
            m_toolbar.Computer.Toggle(m_slotIndex);
        }            
    }

    void ITextPreProcessingNotify.Notify()
    {
        // The label is not rebuilt here. The next LateUpdate rebuilds it.
        m_bindingDirty = true;
    }
}
