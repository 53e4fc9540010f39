/*
 * Server-side loop that sends a working turret drone home when it runs out of ammo, then redeploys
 * it to the same spot. While the drone is Working and enabled, ammo is checked every
 * m_checkInterval seconds. An empty drone records its destination and is recalled. When the drone
 * later reaches Ready at a turret module that PrepareDrone accepts, it is deployed back to the
 * recorded placement. Drone state changes restart the check and move the resupply along.
 */
using UnityEngine;
using UnityEngine.Networking;

public class HelperDroneTurretResupply : MonoBehaviour {
    [NotNull, SerializeField]
    private HelperTurretDrone m_drone;
    [SerializeField]
    private float m_checkInterval = 1.5f;

    private bool m_resupplyActive;
    /// <summary>
    /// Prevents a second scheduled check from stacking on a pending one when state changes also
    /// call CheckAmmoPeriodically.
    /// </summary>
    private bool m_checkScheduled;
    private VerticalPlacement m_placement;
    private System.Action m_onDroneStateChanged;
    private HelperTurretDroneModule m_module;

    private void Awake() {
        m_onDroneStateChanged = OnDroneStateChanged;
        m_drone.Drone.StateChanged += m_onDroneStateChanged;
    }

    private void OnDestroy() {
        m_drone.Drone.StateChanged -= m_onDroneStateChanged;
    }

    private void OnEnable() {
        if (NetworkServer.active) {
            CheckAmmoPeriodically();
        }
    }

    private void OnDisable() {
        m_resupplyActive = false;
    }

    private void CheckAmmoPeriodically() {
        // The loop stops by itself once the drone leaves Working or the component is disabled, and
        // it restarts on the next state change.
        if (!m_checkScheduled && isActiveAndEnabled && m_drone.Drone.CurrentState == HelperDroneState.Working) {
            if (!m_drone.HasAmmo) {
                Resupply();
            } else {
                m_checkScheduled = true;
                // The static lambda gets this component as its argument instead of capturing it.
                this.OnUpdate(m_checkInterval, static s => {
                    s.m_checkScheduled = false;
                    s.CheckAmmoPeriodically();
                }, false);
            }
        }
    }

    private void Resupply() {
        // The placement must be stored before Return, which sends the drone away from it.
        m_placement = m_drone.Drone.Destination;
        m_resupplyActive = true;
        m_drone.Drone.Return();
    }

    private void OnDroneStateChanged() {
        if (NetworkServer.active) {
            CheckAmmoPeriodically();

            if (m_resupplyActive) {
                // A drone no longer heading home means the resupply trip was replaced, so it is
                // dropped.
                if (!m_drone.Drone.ReturnHome) {
                    m_resupplyActive = false;
                }

                // This check does not re-read the flag, so a drone that has just arrived Ready is
                // still redeployed even if the line above cleared the flag.
                if (m_drone.Drone.CurrentState == HelperDroneState.Ready
                    && m_drone.Drone.Module.TryCacheComponentSafe(ref m_module)) {
                    m_resupplyActive = false;
                    // The drone is redeployed only when the module accepts PrepareDrone. Otherwise
                    // it stays docked.
                    if (m_module.PrepareDrone()) {
                        m_drone.Drone.Deploy(m_placement);
                    }
                }
            }
        }
    }
}
