/*
 * Copies the logo of the nearest parent DrillshipLogo onto the module's drone whenever that logo
 * changes or the module reports a drone state change. Without a parent logo, it never subscribes.
 */
using System;
using Utility;
using UnityEngine;

/// <summary>
/// Synchronize drone visual with module logo
/// </summary>
public class HelperDroneLogo : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private HelperDroneModule m_module = null;

    private DrillshipLogo m_logo;
    private DrillshipLogo m_droneLogo;
    private Action<HelperDrone> m_droneStateChanged;
    private Action m_logoChanged;

    private void Awake()
    {

        m_logoChanged = ChangeLogo;
        // Wrapped because the module event passes the drone, while ChangeLogo takes no arguments.
        m_droneStateChanged = (drone) => ChangeLogo();
        m_logo = GetComponentInParent<DrillshipLogo>();
    }
    private void OnEnable()
    {
        if (m_logo != null)
        {
            m_logo.Changed += m_logoChanged;
            m_module.DroneStateChanged += m_droneStateChanged;
        }
    }
    private void OnDisable()
    {
        if (m_logo != null)
        {
            m_logo.Changed -= m_logoChanged;
            m_module.DroneStateChanged -= m_droneStateChanged;
        }
    }

    private void ChangeLogo()
    {
        // Fills m_droneLogo from the current drone, so a replacement drone also receives the logo.
        if (m_module.Drone.TryCacheComponentSafe(ref m_droneLogo))
            m_droneLogo.SetLogo(m_logo.LogoResource, m_logo.UsesPlayerLogo);
    }
}
