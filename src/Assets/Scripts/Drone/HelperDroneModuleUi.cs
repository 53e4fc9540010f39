/*
 * Builds a module's status display data at most once per frame, and only when some getter asks for
 * it. Each public getter calls UpdateState, which fills Data from the drone, or from a preview or
 * manufacturing prefab when there is none. It then lets Updated handlers change the same struct by
 * reference. States are checked in a fixed priority order, and each sets an icon, a progress value
 * and a severity: 0 normal, 1 warning, 2 critical.
 */
using UnityEngine;

public class HelperDroneModuleUi : MonoBehaviour {
    /// <summary>
    /// Handlers get the cached data by reference and change it in place, so whichever runs last
    /// decides the final values.
    /// </summary>
    public delegate void UpdateHandler(ref Data data);

    public struct Data {
        public string Name;
        public Sprite Icon;
        public Sprite HudIcon;
        public Sprite StateIcon;
        public Sprite OverlayIcon;
        public Texture2D Cursor;
        public float StateProgress;
        public int Severity;
    }

    /// <summary>Named values of <see cref="Data.Severity"/>: warning (<see cref="IsWarning"/>).</summary>
    public static class UiSeverity
    {
        public const int Medium = 1;
    }

    [NotNull, SerializeField]
    private HelperDroneModule m_module;
    [NotNull, SerializeField]
    private HelperDroneManufacturing m_manufacturing;
    [NotNull, SerializeField]
    private HelperDroneStateIcons m_stateIcons;

    public event UpdateHandler Updated;

    public HelperDroneModule Module => m_module;
    public HelperDroneManufacturing Manufacturing => m_manufacturing;
    public float ManufacturingProgress => m_manufacturing.Progress;
    public string DroneName {
        get {
            UpdateState();
            return m_uiData.Name;
        }
    }

    public Sprite DroneIcon {
        get {
            UpdateState();
            return m_uiData.Icon;
        }
    }

    public Sprite DroneHudIcon {
        get {
            UpdateState();
            return m_uiData.HudIcon;
        }
    }

    public Texture2D DroneCursor {
        get {
            UpdateState();
            return m_uiData.Cursor;
        }
    }

    public float Progress {
        get {
            UpdateState();
            return m_uiData.StateProgress;
        }
    }

    public Sprite StateIcon {
        get {
            UpdateState();
            return m_uiData.StateIcon;
        }
    }

    public Sprite OverlayIcon {
        get {
            UpdateState();
            return m_uiData.OverlayIcon;
        }
    }

    public int StateSeverity {
        get {
            UpdateState();
            return m_uiData.Severity;
        }
    }

    public bool IsReady {
        get {
            UpdateState();
            // Compares sprites, so an Updated handler that replaces the state icon also changes
            // whether the module counts as ready.
            return m_uiData.StateIcon == m_stateIcons.Ready;
        }
    }

    public bool IsWarning => StateSeverity == 1;
    public bool IsCritical => StateSeverity == 2;

    /// <summary>
    /// Frame on which m_uiData was last rebuilt. The starting value of -1 makes the first read
    /// rebuild it.
    /// </summary>
    private int m_lastUpdate = -1;
    private Data m_uiData;

    private void Reset() {
        // Called by Unity in the editor when the component is added or reset, and fills both
        // references from the same GameObject.
        TryGetComponent(out m_module);
        TryGetComponent(out m_manufacturing);
    }

    private void UpdateState() {
        // Later reads in the same frame reuse the cached data, even if state changed in between.
        if (m_lastUpdate == Time.frameCount) {
            return;
        }

        m_lastUpdate = Time.frameCount;
        UpdateData(ref m_uiData);
        Updated?.Invoke(ref m_uiData);
    }

    private void UpdateData(ref Data data) {
        var drone = m_module.Drone;
        // Without a drone, names and icons come from the call's preview prefab when a call exists,
        // or else from the manufacturing prefab.
        var srcDrone = drone != null
            ? drone
            : m_module.Call != null
                ? m_module.Call.PreviewPrefab
                : m_manufacturing.Prefab;

        data.Name = srcDrone.Name;
        data.Icon = srcDrone.Icon;
        data.HudIcon = srcDrone.HudIcon;
        data.OverlayIcon = null;
        data.Cursor = srcDrone.Cursor;

        // An open module whose behaviour is inactive or disabled is reported first, as critical.
        if (m_module.PackableModule.IsOpened && !m_module.isActiveAndEnabled) {
            data.StateIcon = m_stateIcons.NotFunctional;
            data.StateProgress = 0f;
            data.Severity = 2;
            return;
        }

        if (!m_module.IsDroneAlive) {
            data.StateIcon = m_stateIcons.Destroyed;
            // A lost drone shows the rebuild progress from manufacturing.
            data.StateProgress = m_manufacturing.Progress;
            data.Severity = 2;
            return;
        }

        if (!m_module.PackableModule.IsOpened) {
            data.StateIcon = m_stateIcons.ModuleClosed;
            data.StateProgress = 0f;
            data.Severity = 1;
            return;
        }

        // Reached when the reference counts as alive but gives no drone object, and is shown as
        // working with no progress.
        if (drone == null) {
            data.StateIcon = m_stateIcons.Working;
            data.StateProgress = 0f;
            data.Severity = 0;
            return;
        }

        if (drone.CurrentState == HelperDroneState.Ready) {
            data.StateIcon = m_stateIcons.Ready;
            data.StateProgress = 0f;
            data.Severity = 0;
            return;
        }

        if (drone.CurrentState == HelperDroneState.Working) {
            data.StateIcon = m_stateIcons.Working;
            data.StateProgress = drone.GetProgress(out _);
            data.Severity = 0;
            return;
        }

        // Remaining states use the icon table. A Traveling drone with no destination shows as
        // returning.
        data.StateIcon = m_stateIcons.GetStateIcon(drone.CurrentState, drone.HasDestination);
        data.StateProgress = drone.GetTravelProgress(out _, true);
        data.Severity = 0;
    }
}
