/*
 * Shows and toggles the packed or deployed state of a packable module. On enable it subscribes to
 * the module's StateChanged, paints the icon material for the current state and enables the icon
 * button; without a packable module it hides the container and shows the selectable field instead.
 * OnDisable unsubscribes and clears the reference, so ToggleState does nothing while disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModuleBlockPackableUi : ModuleBlockUi
{
    [SerializeField, NotNull]
    private GameObject m_container;
    [SerializeField, NotNull]
    private Button m_iconButton;
    [SerializeField, NotNull]
    private GameObject m_selectableField;
    [SerializeField, NotNull]
    private Image m_image;
    [SerializeField, NotNull]
    private Material m_materialDeployed;
    [SerializeField, NotNull]
    private Material m_materialDeploying;
    [SerializeField, NotNull]
    private Material m_materialPacked;
    [SerializeField, NotNull]
    private Material m_materialPacking;

    private PackModuleUseTarget m_module;
    /// <summary>
    /// Stored once so the same delegate instance is added to and removed from StateChanged.
    /// </summary>
    private readonly PackableStateChangedDelegate m_changedHandler;

    public ModuleBlockPackableUi()
    {
        m_changedHandler = OnStateChanged;
    }

    private void OnEnable()
    {
        m_module = Module.PackableModule;
        if (m_module != null)
        {
            m_module.Module.StateChanged += m_changedHandler;
            // Called directly so the icon matches the current state before any change event
            // arrives.
            OnStateChanged(false);
            m_container.SetActive(true);
            m_iconButton.enabled = true;
            m_selectableField.SetActive(false);
        }

        else
        {
            m_container.SetActive(false);
            m_iconButton.enabled = false;
            m_selectableField.SetActive(true);
        }
    }

    private void OnDisable()
    {
        if (m_module != null)
        {
            m_module.Module.StateChanged -= m_changedHandler;
            m_module = null;
        }
    }

    public void ToggleState()
    {
        if (m_module != null)
            m_module.ToggleOpen(Player.Local);
    }

    private void OnStateChanged(bool targetStateChanged)
    {
        m_image.material = GetMaterial(m_module.Module.CurrentState);
    }

    private Material GetMaterial(PackableState currentState)
    {
        // StandBy and Running both count as deployed; any state not listed falls through to the
        // packed material.
        switch (m_module.Module.CurrentState)
        {
            case PackableState.StandBy:
            case PackableState.Running:
                return m_materialDeployed;
            case PackableState.Opening:
                return m_materialDeploying;
            case PackableState.Closing:
                return m_materialPacking;
            default:
                return m_materialPacked;
        }
    }
}
