/*
 * Adapts the module's status display for turret drones by handling the module Ui's Updated event
 * after the base data is filled. It shows the turret drone and weapon, and it overrides the state
 * with critical no-weapon or no-ammo icons. It also exposes the drone's total ammo for display.
 */
using UnityEngine;

public class HelperDroneModuleTurretUi : MonoBehaviour {
    [NotNull, SerializeField]
    private HelperTurretDroneModule m_module;
    [NotNull, SerializeField]
    private Sprite m_noAmmo;
    [NotNull, SerializeField]
    private Sprite m_noWeapon;

    public HelperTurretDroneModule TurretModule => m_module;

    public int TurretDroneAmmo {
        get {
            // Reads 0 when the weapon is missing or the drone has no HelperDroneTurretUi. The
            // component lookup is cached in m_droneUi.
            if (m_module.IsMissingWeapon || !m_module.Drone.TryCacheComponentSafe(ref m_droneUi)) {
                return 0;
            }

            return m_droneUi.TotalAmmoAmount;
        }
    }

    private HelperDroneModuleUi.UpdateHandler m_uiUpdated;

    private HelperDroneTurretUi m_droneUi;

    private void Awake() {
        m_uiUpdated = OnUiUpdated;
        m_module.Module.Ui.Updated += m_uiUpdated;
    }

    private void OnDestroy() {
        m_module.Module.Ui.Updated -= m_uiUpdated;
    }

    private void OnUiUpdated(ref HelperDroneModuleUi.Data data) {
        var drone = m_module.Drone;

        // A drone that is out and not Ready is shown as it is. Otherwise the requested prefab is
        // shown, so a docked or missing drone displays the chosen loadout.
        var resolvedDrone = drone != null && drone.Drone.CurrentState != HelperDroneState.Ready
            ? drone
            : m_module.RequestedDronePrefab;

        data.Name = resolvedDrone.Drone.Name;
        data.Icon = resolvedDrone.Drone.Icon;
        data.HudIcon = resolvedDrone.Drone.HudIcon;
        // The overlay shows the weapon item, replacing the null set by the base data.
        data.OverlayIcon = resolvedDrone.WeaponItem.Icon;

        // A missing weapon takes priority over the ammo check. If neither applies, the state
        // fields set by the base UI are kept.
        if (m_module.IsMissingWeapon) {
            data.StateIcon = m_noWeapon;
            data.StateProgress = 0f;
            data.Severity = 2;
        } else if (drone != null) {
            // Running out of ammo is flagged only while the drone is docked and Ready or Working.
            // Travel and other states keep the base icon.
            if (drone.Drone.CurrentState == HelperDroneState.Ready || drone.Drone.CurrentState == HelperDroneState.Working) {
                if (!drone.HasAmmo) {
                    data.StateIcon = m_noAmmo;
                    data.StateProgress = 0f;
                    data.Severity = 2;
                }
            }
        }
    }
}
