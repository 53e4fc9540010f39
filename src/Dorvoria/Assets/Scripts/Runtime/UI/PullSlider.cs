/*
 * A Selectable that changes a float by dragging instead of moving along a track. Each drag event
 * adds the pointer delta, projected on m_dragDirection, times a per-pixel step fixed at
 * pointer-down. That step is m_dragPerPixel of the start value, clamped to [m_minDrag, m_maxDrag].
 * The value is mirrored in m_text, and text typed there is parsed back into the value. Every
 * change goes through Set, which refreshes the text and raises onValueChanged only when the value
 * really changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Profiling;
using UnityEngine.UI;

public class PullSlider : Selectable, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
{
    /// <summary>
    /// The step is proportional to the value. A start value of 200 with 0.01 moves the value 2 per
    /// pixel.
    /// </summary>
    [SerializeField, Tooltip("How much value changes per pixel of dragging (by proportion)")]
    private float m_dragPerPixel = 0.01f;
    [SerializeField, Tooltip("Minimum drag per pixel (absolute)")]
    private float m_minDrag = 0.001f;
    [SerializeField, Tooltip("Maximum drag per pixel (absolute)")]
    private float m_maxDrag = 10000;
    /// <summary>
    /// Not normalized, so its length also scales the step, and its sign picks which way increases
    /// the value.
    /// </summary>
    [SerializeField]
    private Vector2 m_dragDirection = Vector2.right;
    [SerializeField]
    private float m_value;
    [SerializeField]
    private FloatEvent m_onValueChanged;
    [SerializeField]
    private TMP_InputField m_text;
    [SerializeField]
    private string m_format = "{0}";
    [SerializeField]
    private float m_formatMultiplier = 1f;
    [NotNull, SerializeField]
    private RectTransform m_dragRect;
    /// <summary>
    /// Captured in OnPointerDown, so the step stays constant for a whole drag even as the value
    /// changes.
    /// </summary>
    private float m_startDragValue;
    public FloatEvent onValueChanged => m_onValueChanged;
    public float value
    {
        get => m_value;
        set => Set(value);
    }
    public float DragPerPixelRatio => m_dragPerPixel;
    public float MinDrag => m_minDrag;
    public float MaxDrag => m_maxDrag;
    [Display]
    protected float DragPerPixelAbsolute => CalculateDragAmountPerPixel(m_startDragValue);

    #region MonoBehaviour
    protected override void Awake()
    {
        base.Awake();
        // While typing, the value follows the text without rewriting the field. On end edit, the
        // field is reformatted.
        m_text.onValueChanged.AddListener(str => ParseValue(str, false));
        m_text.onEndEdit.AddListener(str => ParseValue(str, true));
        // Shows the serialized starting value in the text field.
        UpdateVisuals();
    }
    #endregion
    #region Public
    public float CalculateDragAmountPerPixel(float startValue)
    {
        // A zero or negative start value gives a product at or below zero, which clamps up to
        // m_minDrag. For example, -500 * 0.01 = -5 becomes 0.001.
        return Mathf.Clamp(startValue * m_dragPerPixel, m_minDrag, m_maxDrag);
    }
    public virtual void GraphicUpdateComplete()
    {
    }
    public virtual void LayoutComplete()
    {
    }
    public virtual void OnInitializePotentialDrag(PointerEventData eventData)
    {
        // Turns off the drag threshold, so the first pixel of movement already counts.
        eventData.useDragThreshold = false;
    }
    #endregion
    #region Pull
    private void UpdateDrag(PointerEventData eventData, Camera cam)
    {
        // Pointer movement along the drag direction, in pixels.
        var ratio = Vector2.Dot(eventData.delta, m_dragDirection);
        ratio = DragPerPixelAbsolute * ratio;
        Set(m_value + ratio);
    }
    #endregion
    private bool MayDrag(PointerEventData eventData)
    {
        return IsActive() && IsInteractable()
            && eventData.button == PointerEventData.InputButton.Left;
    }
    private void UpdateVisuals()
    {
        if (m_text != null)
        {
            // The shown text is the value times m_formatMultiplier. For example, 0.25 with
            // multiplier 100 and format "{0}%" shows "25%".
            m_text.SetTextWithoutNotify(string.Format(m_format, m_value * m_formatMultiplier));
        }
    }
    private void ParseValue(string textValue, bool updateInput)
    {
        // Text that fails to parse is ignored, and the value is left unchanged.
        if (float.TryParse(textValue, out var invariantValue))
        {
            Set(invariantValue, true, updateInput);
        }
    }
    public override void OnPointerDown(PointerEventData eventData)
    {
        // Non-left or inactive presses return before the base handling and leave the start value
        // unchanged.
        if (!MayDrag(eventData))
            return;

        base.OnPointerDown(eventData);

        m_startDragValue = m_value;
    }
    private float ClampValue(float input)
    {
        return input;
    }
    public void SetValueWithoutNotify(float value)
    {
        // The text is still refreshed, but no event is raised.
        Set(value, false);
    }
    protected virtual void Set(float input, bool sendCallback = true, bool updateInput = true)
    {
        var newValue = ClampValue(input);
        // Setting the current value again does nothing: no text refresh and no event.
        if (m_value != newValue)
        {
            m_value = newValue;
            if (updateInput && m_text != null)
            {
                UpdateVisuals();
            }
            if (sendCallback)
            {
                UISystemProfilerApi.AddMarker("Slider.value", this);
                m_onValueChanged.Invoke(newValue);
            }
        }
    }
    public virtual void OnDrag(PointerEventData eventData)
    {
        // Tests where the press hit, not where the pointer is now. A drag that began inside
        // m_dragRect keeps working after the pointer leaves it.
        if (MayDrag(eventData) && RectTransformUtility.RectangleContainsScreenPoint(m_dragRect, eventData.pointerPressRaycast.screenPosition, eventData.enterEventCamera))
        {
            UpdateDrag(eventData, eventData.pressEventCamera);
        }
    }
    #region ICanvasElement
    public void Rebuild(CanvasUpdate executing)
    {
        // Re-raises onValueChanged with the current value during the prelayout pass. Other passes
        // do nothing.
        if (executing == CanvasUpdate.Prelayout)
            onValueChanged.Invoke(value);
    }
    Transform ICanvasElement.transform
    {
        get
        {
            return transform;
        }
    }
    #endregion
}
