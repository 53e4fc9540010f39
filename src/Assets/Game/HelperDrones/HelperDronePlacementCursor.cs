using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Map cursor UI element showing valid drone positions.
/// </summary>
[DefaultExecutionOrder(-1)]
public class HelperDronePlacementCursor : MonoBehaviour
{
    /// <summary>
    /// Expected controller layout name.
    /// </summary>
    [SerializeField, NotNull] private string m_controllerSchema = "Controller";

    /// <summary>
    /// Helper drone map UI component.
    /// </summary>
    [SerializeField, NotNull] private HelperDroneMapUi m_mapUi;

    /// <summary>
    /// Map tooltip component used to determine whether mouse is over map.
    /// </summary>
    [SerializeField, NotNull] private MapTooltipBehaviour m_tooltipBehaviour;

    /// <summary>
    /// Default drone mouse cursor used when drone does not overrides it.
    /// </summary>
    [SerializeField, NotNull] private Texture2D m_defultDroneCursor;

    /// <summary>
    /// Controller on-screen cursor object.
    /// </summary>
    [SerializeField, NotNull] private Image m_controllerCursor;

    /// <summary>
    /// Custom mouse cursor data object.
    /// </summary>
    [SerializeField, NotNull] private CursorData m_mouseCursor;

    /// <summary>
    /// True when mouse cursor is over map.
    /// </summary>
    protected bool IsMouseOverMap => m_tooltipBehaviour.HasMouse;

    /// <summary>
    /// True if controller is used.
    /// </summary>
    protected bool IsControllerActive => string.IsNullOrEmpty(m_controllerSchema) || m_controllerSchema.Equals(InputBindingTextPreprocessor.HintInputSchema, System.StringComparison.OrdinalIgnoreCase);

    private void OnDisable()
    {
        m_controllerCursor.gameObject.SetActive(false);
    }

    private void Update()
    {
        UpdateCursor();
    }

    /// <summary>
    /// Refreshes cursor state.
    /// </summary>
    private void UpdateCursor()
    {
        if (IsControllerActive)
        {
            m_controllerCursor.gameObject.SetActive(true);
            m_controllerCursor.overrideSprite = m_mapUi.SelectedModule != null ? m_mapUi.SelectedModule.DroneHudIcon : null;
            m_mouseCursor.Visible = false;
            m_mouseCursor.Lock = CursorLockMode.Locked;
        }
        else
        {
            if (IsMouseOverMap)
            {
                var cursorTexture = m_mapUi.SelectedModule != null && m_mapUi.SelectedModule.DroneCursor != null ? m_mapUi.SelectedModule.DroneCursor : m_defultDroneCursor;
                m_mouseCursor.Texture = cursorTexture;
                m_mouseCursor.Visible = true;
                m_mouseCursor.Lock = CursorLockMode.None;
                m_mouseCursor.Hotspot = new Vector2(cursorTexture.width * 0.5f, cursorTexture.height * 0.5f);
            }
            else
            {
                m_mouseCursor.Texture = null;
                m_mouseCursor.Hotspot = Vector2.zero;
                m_mouseCursor.Visible = true;
                m_mouseCursor.Lock = CursorLockMode.None;
            }
        }
    }
}
