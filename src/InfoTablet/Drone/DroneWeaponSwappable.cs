/*
 * Updates drone weapon swap and return controls every frame from the turret drone module in the UI
 * context. It enables a swap indicator, toggles the return button or the return container, and
 * fills a progress bar while the drone travels back. ReturnDrone is the button handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class DroneWeaponSwappable : MonoBehaviour
{
    [SerializeField, NotNull] private UiContext m_context;
    [SerializeField, NotNull, Tooltip("Object enabled when weapon can be swapped")] private Behaviour m_weaponSwapAvailable;
    [SerializeField] private Button m_returnButton;
    [SerializeField] private GameObject m_returnContainer;
    [SerializeField] private Slider m_returnProgressBar;

    private HelperTurretDroneModule m_module;

    private void Update()
    {
        m_weaponSwapAvailable.enabled = m_context.Context.TryCacheComponentSafe<HelperTurretDroneModule>(ref m_module) && m_module.CanChangeRequestedWeapon;
        if (m_returnButton != null)
        {
            // The button and the container use opposite conditions. The button is usable while the
            // drone has a destination, and the container shows when it has none.
            m_returnButton.interactable = m_module != null && m_module.Drone != null && m_module.Drone.Drone.HasDestination;
        }
        if (m_returnContainer != null)
        {
            m_returnContainer.SetActive(m_module != null && m_module.Drone != null && !m_module.Drone.Drone.HasDestination);
        }
        // The progress bar is updated only while it is active and enabled. It shows 0 unless the
        // drone is returning.
        if (m_returnProgressBar != null && m_returnProgressBar.isActiveAndEnabled)
        {
            m_returnProgressBar.normalizedValue = IsReturning(m_module) ? m_module.Drone.Drone.GetTravelProgress(out var _, true) : 0f;
        }
    }

    private static bool IsReturning(HelperTurretDroneModule module)
    {
        // Counts as returning whenever a drone exists and is not deploying, going to the surface
        // or working.
        return module != null && module.Drone != null && module.Drone.Drone.CurrentState != HelperDroneState.Deploying && module.Drone.Drone.CurrentState != HelperDroneState.GoingSurface && module.Drone.Drone.CurrentState != HelperDroneState.Working;
    }

    public void ReturnDrone()
    {
        if (m_context.Context.TryCacheComponentSafe<HelperTurretDroneModule>(ref m_module))
        {
            m_module.Module.Call.ReturnDrone();
        }
    }
}
