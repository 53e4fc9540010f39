/*
 * Shows a tooltip for the map point under the cursor: a temperature override's text, or the
 * material there with its temperature, or an impassable text, in °C or °F as set in options. Each
 * frame it first finds the cursor in this rect's local space, from the mouse or from an on-screen
 * controller cursor while a gamepad is active, then converts that to world units through the map
 * scale. Switching to the controller cursor stores the mouse position, and switching back warps
 * the mouse there. Tooltips are hidden in the surface view and where the map memory does not
 * report the point visible.
 */
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// An order of -1 makes this Update run before scripts left at the default order 0.
/// </summary>
[DefaultExecutionOrder(-1)]
public class MapTooltipBehaviour : LocalizedBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private LocalizedString m_impassable = LocalizedString.Null;

    [NotNull, SerializeField]
    private MapUi m_map;

    [NotNull, SerializeField]
    private GameObject m_container;

    [NotNull, SerializeField, FormerlySerializedAs("m_tooltipText")]
    private TMPro.TextMeshProUGUI m_temperatureTooltipText;

    [SerializeField, FormerlySerializedAs("m_tooltipIcon")]
    private Image m_temperatureTooltipIcon;

    [NotNull, SerializeField]
    private RectTransform m_controllerCursor;

    private StringBuilder m_text = new StringBuilder(64);

    private bool m_hasMouse;
    private bool m_controllerCursorActive;
    private MapMemory m_memory;

    private Vector2 m_originalMousePos;
    private Vector2 m_localCursorPos;

    private static string TempSymbol => Options.Instance.Fahrenheit ? " °F" : " °C";

    [Display]
    public bool HasMouse => m_hasMouse;

    [Display]
    public bool ControllerCursorActive => m_controllerCursorActive;

    [Display]
    public bool ShowTooltips => isActiveAndEnabled;

    [Display]
    public bool IsControllerActive => ActiveInputDevice.CurrentDevice is Gamepad;

    private void OnEnable()
    {
        m_memory = Island.Current.TryGetComponentSafe<MapMemory>();
    }

    private void OnDisable()
    {
        SetControllerCursor(false);
    }

    private void Update()
    {
        UpdateCursor();
        UpdateTemperatureTooltip();
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        m_hasMouse = true;
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        m_hasMouse = false;
    }

    private void UpdateCursor()
    {
        if (ShowTooltips && IsControllerActive)
        {
            SetControllerCursor(true);
            // rect.position plus pivot times size is the pivot point in the cursor's own local
            // space; for a rect starting at (-10,-10) with size 20 and pivot 0.5, this is (0,0).
            Vector2 pos = m_controllerCursor.rect.position + m_controllerCursor.pivot * m_controllerCursor.rect.size;
            Vector3 worldPos = m_controllerCursor.TransformPoint(pos);
            m_localCursorPos = (Vector2)transform.InverseTransformPoint(worldPos);
        }
        else
        {
            // The null camera suits a screen-space overlay canvas; if the conversion fails, the
            // position falls back to zero.
            m_localCursorPos = RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, Input.mousePosition, null, out Vector2 pos) ? pos : default;
            SetControllerCursor(false);
        }
    }

    private void SetControllerCursor(bool enabled)
    {
        // The guard makes the mouse position get stored or warped back only once per switch, not
        // every frame.
        if (m_controllerCursorActive != enabled)
        {
            m_controllerCursorActive = enabled;
            m_controllerCursor.gameObject.SetActive(enabled);

            if (enabled)
            {
                m_originalMousePos = Mouse.current.position.ReadValue();
            }
            else
            {
                Mouse.current.WarpCursorPosition(m_originalMousePos);
            }
        }
    }

    private void UpdateTemperatureTooltip()
    {
        if (ShowTooltips && (m_hasMouse || IsControllerActive) && !m_map.Surface)
        {
            // Dividing by the map scale turns the local cursor offset into world units, the
            // reverse of MapUi's world-to-map multiplication.
            UpdateTooltip(m_localCursorPos / m_map.Scale);
        }
        else
        {
            SetTooltip(null, null);
        }
    }

    private bool TryGetMaterial(Vector2 worldPosition, out CellMaterial material)
    {
        // Without a boarded train there is no travel data to sample, so no material is found.
        if (m_map.BoardedDrillship.TrainWagons == null)
        {
            material = null;
            return false;
        }
        Train train = m_map.BoardedDrillship.TrainWagons.Train;
        material = TrainTravel.GetMaterial(train.Travel.GetAreaMask(m_map.IslandLevel, worldPosition));
        return material != null;
    }

    private static int GetUiTemperature(float temperature)
    {
        if (Options.Instance.Fahrenheit)
        {
            // Example: 20 °C becomes 68 °F before rounding to a whole number.
            temperature = temperature * 9f / 5f + 32f;
        }
        return Mathf.RoundToInt(temperature);
    }

    private void UpdateTooltip(Vector2 worldPosition)
    {
        if (!m_memory.IsVisible(m_map.IslandLevel, m_map.Surface, worldPosition))
        {
            SetTooltip(null, null);
            return;
        }

        // An override at this point takes priority over the material lookup.
        if (!m_map.Surface && MapTemperatureOverride.TryGetTemperature(worldPosition, m_map.IslandLevel, out MapTemperatureOverride temp))
        {
            m_text.Clear()
                .Append(temp.Tooltip).AppendLine()
                .Concat(GetUiTemperature(temp.Temperature)).Append(TempSymbol);
            SetTooltip(m_text);
            return;
        }

        if (TryGetMaterial(worldPosition, out CellMaterial material))
        {
            m_text.Clear().Append((string)material.MaterialName).AppendLine()
                .Concat(GetUiTemperature(material.Temperature)).Append(TempSymbol);
            SetTooltip(m_text);
            return;
        }

        // A visible point with no material falls through to the impassable text.
        SetTooltip(m_text.Clear().Append((string)m_impassable));
    }

    /// <summary>
    /// Null text hides the container. Callers here pass no icon, so an assigned icon image has its
    /// override cleared.
    /// </summary>
    private void SetTooltip(StringBuilder text, Sprite icon = null)
    {
        if (text != null)
        {
            m_temperatureTooltipText.SetText(text);
            if (m_temperatureTooltipIcon != null)
            {
                m_temperatureTooltipIcon.overrideSprite = icon;
            }
            m_container.SetActive(true);
        }
        else
        {
            m_container.SetActive(false);
        }
    }

    protected override void Localize(LocalizationProcessor handler)
    {
        // Lets the localization pass resolve the impassable string.
        handler.Process(ref m_impassable);
    }
}
