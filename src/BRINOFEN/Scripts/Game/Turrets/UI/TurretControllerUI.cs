/*
 * Exposes the active turret's state to the HUD and crosshair as read-only properties, and each
 * frame toggles the overlay, message, crosshair and packing objects from that same state.
 * Everything is read through m_controller: the active turret, its weapon and reloader, an optional
 * helper drone, and the packable module that opens and closes. Components are looked up lazily and
 * cached in the private fields via TryCacheComponentSafe. Most properties fall back to null, zero,
 * an empty string or a default state when a piece is missing.
 */
using System.Text;
using UnityEngine;

/// <summary>
/// UI controlling turret control and turret ammo. 
/// Shows error messages when turret is not present etc.
/// Shows reload progress and ammo count.
/// </summary>
public class TurretControllerUI : MonoBehaviour, ICrosshairSourceProvider
{
    [NotNull, SerializeField] private TurretController m_controller;
    [NotNull, SerializeField] private GameObject m_noTurretErrorText;
    [NotNull, SerializeField] private GameObject m_closedErrorText;
    [NotNull, SerializeField] private GameObject m_openingText;
    [NotNull, SerializeField] private GameObject m_closingText;
    [NotNull, SerializeField] private GameObject m_droneReturningText;
    [NotNull, SerializeField] private GameObject m_controlledByOtherText;
    [NotNull, SerializeField] private GameObject m_noTurretOverlay;
    [NotNull, SerializeField] private GameObject m_closedOverlay;
    [NotNull, SerializeField] private GameObject m_crosshair;
    [Tooltip(""), SerializeField] private GameObject m_deployed;
    [Tooltip(""), SerializeField] private GameObject m_packing;

    [SerializeField, Range(0.001f, 1f), Tooltip("When deploy state is more than this value, module is considered deployed")]
    private float m_deployStateThreshold = 0.45f;
    
    private Health m_health;
    private ItemObject m_turretItemObject;
    private TurretController m_otherController;
    private Player m_otherPlayer;

    public float HealthLevel
    {
        get
        {
            // Returns 0 when the active turret has no Health component to cache.
            if (!m_controller.ActiveTurret.TryCacheComponentSafe(ref m_health))
                return 0f;

            return m_health.Level;
        }
    }

    public Sprite Icon
    {
        get
        {
            if (!m_controller.ActiveTurret.TryCacheComponentSafe(ref m_turretItemObject))
                return null;

            return m_turretItemObject.Item.GetIcon();
        }
    }

    public Sprite OverlayIcon =>
        m_controller.Drone != null ? m_controller.Drone.WeaponItem.GetIcon() : null;

    public Sprite AmmoIcon
    {
        get
        {
            if (m_controller.ActiveTurret == null ||
                m_controller.ActiveTurret.Weapon.Reloader == null ||
                m_controller.ActiveTurret.Weapon.Reloader.LoadedAmmoItem == null)
            {
                return null;
            }
            
            return m_controller.ActiveTurret.Weapon.Reloader.LoadedAmmoItem.GetIcon();
        }
    }

    public string ControllingPlayerName
    {
        get
        {
            // Follows the turret to its remote controller, then that controller's active user,
            // then the user's Player, and the name is empty if any link is missing.
            if (m_controller.ActiveTurret != null &&
                m_controller.ActiveTurret.RemoteController.TryCacheComponentSafe(ref m_otherController) &&
                m_otherController.ActiveUser.TryGetValue(out var user) &&
                user.TryCacheComponentSafe(ref m_otherPlayer))
            {
                return m_otherPlayer.Name;
            }

            return string.Empty;
        }
    }

    public bool HasTurret => m_controller.HasActiveTurret;
    public bool HasTurretTarget => m_controller.ActiveTurret != null && m_controller.ActiveTurret.HasTarget;
    public bool IsControllingTurret => m_controller.IsControllingTurret;

    public bool IsDeployed => m_controller.IsTurretDeployed;
    public bool IsModuleAvailable => m_controller.PackableModule != null;
    /// <summary>
    /// Without a packable module both progress values report 1, so the turret reads as fully
    /// deployed and fully packed at once; with DeployProgress 0.25, PackProgress is 0.75.
    /// </summary>
    public float DeployProgress => m_controller.PackableModule != null ? m_controller.PackableModule.DeployProgress : 1f;
    public float PackProgress => m_controller.PackableModule != null ? 1f - m_controller.PackableModule.DeployProgress : 1f;

    public bool IsReloading => m_controller.ActiveTurret != null && m_controller.ActiveTurret.Weapon.IsReloading;

    public float ReloadProgress
    {
        get
        {
            if (m_controller.ActiveTurret == null) return 0f;
            if (!m_controller.ActiveTurret.Weapon.IsReloading) return 0f;

            return m_controller.ActiveTurret.Weapon.Reloader.ReloadProgress;
        }
    }

    /// <summary>
    /// StandBy is reported when there is no module, so Update shows none of the closed, closing or
    /// opening texts.
    /// </summary>
    public PackableState ModuleState => m_controller.PackableModule != null ? m_controller.PackableModule.CurrentState : PackableState.StandBy;
    
    ToolUser ICrosshairSourceProvider.ToolUser => m_controller.ActiveTurret;
    GameObject ICrosshairSourceProvider.EventSource => m_controller.gameObject;
    /// <summary>
    /// Falls back to the controller's forward axis when no turret is active.
    /// </summary>
    Vector3 ICrosshairSourceProvider.ViewDirection => m_controller.ActiveTurret != null ? m_controller.ActiveTurret.AimingRay.direction : m_controller.transform.forward;

    public void WriteAmmo(StringBuilder result)
    {
        // Leaves the builder unchanged when there is no turret or reloader.
        if (m_controller.ActiveTurret != null && m_controller.ActiveTurret.Weapon.Reloader != null)
            m_controller.ActiveTurret.Weapon.Reloader.GetAmmoDisplay(out _, result);
    }

    private void Update()
    {
        // With a drone present, deploy is 1 only while the drone is Working and 0 otherwise;
        // without a drone it is the module's deploy progress, which is 1 when there is no module.
        float deploy = m_controller.Drone != null
            ? m_controller.Drone.Drone.CurrentState == HelperDroneState.Working ? 1 : 0
            : DeployProgress;
        bool isPacking = deploy < 1;
        // Deployed needs exactly 1, so any value below it counts as packing; for example, 0.6
        // shows the packing object but no crosshair.
        bool isDeployed = deploy == 1f;
        var state = ModuleState;
        bool hasTurret = m_controller.ActiveTurret != null;
        bool isControlledByOther = hasTurret && !m_controller.IsControllingTurret;
        bool isDroneIsReturning = m_controller.Drone != null && m_controller.Drone.Drone.CurrentState != HelperDroneState.Working;
        
        m_noTurretOverlay.SetActive(!hasTurret);
        // The closed overlay appears only below the threshold: with the default 0.45, a deploy
        // value of 0.3 shows it and 0.6 does not.
        m_closedOverlay.SetActive(hasTurret && deploy < m_deployStateThreshold);

        m_noTurretErrorText.SetActive(!hasTurret);

        m_controlledByOtherText.SetActive(isControlledByOther);
        // The closed message is hidden while another controller holds the turret, so only the
        // controlled-by-other text shows.
        m_closedErrorText.SetActive(state == PackableState.Closed && !isControlledByOther);
        m_closingText.SetActive(state == PackableState.Closing);
        m_openingText.SetActive(state == PackableState.Opening);
        m_droneReturningText.SetActive(isDroneIsReturning);

        m_crosshair.SetActive(hasTurret && isDeployed);
        m_packing.SetActive(hasTurret && isPacking);
        m_deployed.SetActive(hasTurret && isDeployed);
    }
}
