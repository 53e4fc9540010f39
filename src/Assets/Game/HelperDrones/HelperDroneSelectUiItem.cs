using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Helper drone UI item.
/// </summary>
public class HelperDroneSelectUiItem : ItemElement<HelperDroneModuleUi>, ILocalizable
{
    /// <summary>
    /// Owner of this UI item.
    /// </summary>
    [SerializeField, NotNull] private HelperDroneBaseUi m_owner;

    /// <summary>
    /// Primary drone icon.
    /// </summary>
    [SerializeField, NotNull] private Image m_icon;

    /// <summary>
    /// Secondary drone icon with alpha cut.
    /// </summary>
    [SerializeField, NotNull] private Image m_overlayIcon;

    /// <summary>
    /// Drone state icon.
    /// </summary>
    [SerializeField, NotNull] private Image m_stateIcon;

    /// <summary>
    /// Drone status text.
    /// </summary>
    [SerializeField, NotNull] private TMP_Text m_status;

    /// <summary>
    /// Selected indicator.
    /// </summary>
    [SerializeField, NotNull] private GameObject m_selection;

    /// <summary>
    /// Closed text.
    /// </summary>
    [SerializeField] private LocalizedString m_closedText;

    /// <summary>
    /// Building text format.
    /// </summary>
    [SerializeField] private LocalizedString m_buildingText;

    /// <summary>
    /// Traveling color.
    /// </summary>
    [SerializeField] private Color m_travelling = new Color(1.0f, 0.6267f, 0.0f);

    /// <summary>
    /// Warning color.
    /// </summary>
    [SerializeField] private Color m_warning = Color.yellow;

    /// <summary>
    /// Error color.
    /// </summary>
    [SerializeField] private Color m_error = Color.red;

    /// <summary>
    /// Optional selectable component.
    /// </summary>
    [SerializeField] private Selectable m_selectable;

    /// <summary>
    /// Data used to populate UI.
    /// </summary>
    private HelperDroneModuleUi m_module;

    public GameObject Selection => m_selection;

    private void Awake()
    {
        LocalizationManager.Localize(this);
    }

    private void Update()
    {
        var color = GetColor(m_module);
        m_icon.overrideSprite = m_module.DroneIcon;
        m_icon.color = color;
        m_overlayIcon.overrideSprite = m_module.OverlayIcon;
        m_overlayIcon.color = color;
        m_stateIcon.overrideSprite = m_module.StateIcon;

        m_selection.SetActive(m_module == m_owner.SelectedModule);
        if (m_selectable != null)
        {
            m_selectable.interactable = m_owner.CanActivate(m_module.Module);
        }

        if (!m_module.Module.PackableModule.IsOpened)
        {
            m_status.SetTextValue(m_closedText.Text);
        }
        else if (m_module.Module.Drone != null)
        {
            m_status.SetTextValue(string.Empty);
        }
        else if (m_module.Manufacturing.isActiveAndEnabled && m_module.Manufacturing.IsManufacturing)
        {
            m_status.SetTextFormat(m_buildingText, m_module.Manufacturing.RemainingTime);
        }
        else
        {
            m_status.SetTextFormat(m_buildingText, "∞");
        }
    }

    /// <summary>
    /// Initializes UI element.
    /// </summary>
    /// <param name="data">Module data for this UI.</param>
    public override void SetData(in HelperDroneModuleUi data)
    {
        m_module = data;
    }

    /// <summary>
    /// Marks this module UI as selected.
    /// </summary>
    public void SelectDrone()
    {
        if (m_owner.CanActivate(m_module.Module))
        {
            m_owner.SelectModule(m_module);
        }
    }

    /// <summary>
    /// Toggles module UI selection.
    /// </summary>
    public void ToggleSelection()
    {
        if (m_owner.SelectedModule == m_module)
        {
            m_owner.SelectModule(null);
        }
        else if (m_owner.CanActivate(m_module.Module))
        {
            m_owner.SelectModule(m_module);
        }
    }

    /// <summary>
    /// Gets module UI color.
    /// </summary>
    /// <param name="module">Module with state to test.</param>
    /// <returns>Module color.</returns>
    private Color GetColor(HelperDroneModuleUi module)
    {
        if (module.IsCritical)
        {
            return m_error;
        }
        else if (module.IsWarning)
        {
            return m_warning;
        }
        else if (IsTraveling(module))
        {
            return m_travelling;
        }
        else
        {
            return Color.white;
        }
    }

    /// <summary>
    /// Check if drone is traveling.
    /// </summary>
    /// <param name="module">Module with state to test.</param>
    /// <returns>True if drone is busy.</returns>
    private bool IsTraveling(HelperDroneModuleUi module)
    {
        return module.Module.Drone != null && module.Module.Drone.CurrentState != HelperDroneState.Working && module.Module.Drone.CurrentState != HelperDroneState.InBay;
    }

    void ILocalizable.Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_closedText);
        handler.Process(ref m_buildingText);
    }
}
