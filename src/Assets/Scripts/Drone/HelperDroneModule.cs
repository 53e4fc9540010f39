/*
 * Holds the drone assigned to a drillship module and keeps the deploy animation, drone state and
 * network observers in step with it. The drone is kept in a network reference that only the server
 * changes through SetDrone, which also frees the drone from any other module and raises
 * DroneStateChanged. Clients raise the same event after each deserialize. Train, packable-module,
 * animation-timeline and spawn events feed back into the drone's state evaluation or call it home.
 * Enabling registers the module with its drillship and re-applies the deploy pose; disabling snaps
 * the module packed and unregisters it.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Networking;

public class HelperDroneModule : NetworkBehaviour, INotificationReceiver, IPersistentBehaviourPostLoad, IDrillshipSystem {
    /// <summary>
    /// Train states that count as underground for this module. Matching any one of these bits is
    /// enough.
    /// </summary>
    private const TrainState TeleportStates = TrainState.Travel | TrainState.Surface;

    [NotNull, SerializeField]
    private PackableModule m_module;
    [NotNull, SerializeField]
    private HelperDroneModuleUi m_ui;
    [SerializeField]
    private HelperDroneCall m_call;
    [NotNull, SerializeField]
    private Target m_target;
    [NotNull, SerializeField]
    private ToggleAnimation m_animation;
    [NotNull, SerializeField]
    private Transform m_pivot;
    [SerializeField, Tooltip("True when deploy and load end animation pose matches")]
    private bool m_deployLoadPoseMatches = true;

    private Drillship m_drillship;
    private Train m_train;

    public event Action<HelperDrone> DroneStateChanged;

    public PackableModule PackableModule => m_module;
    public HelperDroneModuleUi Ui => m_ui;
    public HelperDroneCall Call => m_call;
    public Target Target => m_target;
    public ToggleAnimation Animation => m_animation;
    public Transform Pivot => m_pivot;

    public bool DeployLoadPoseMatches => m_deployLoadPoseMatches;

    public Drillship Drillship => m_drillship;
    public Train Train => m_train;

    [Display(95)]
    public HelperDrone Drone => m_drone.GetValueOrDefault();
    public bool IsDroneAlive => !m_drone.IsNull;
    public bool IsDeployed => m_animation.CurrentState && !m_animation.IsAnimating;
    public bool IsPacked => !m_animation.CurrentState && !m_animation.IsAnimating;
    /// <summary>
    /// Is false when the drillship is not a TrainWagons, because no train is then found.
    /// </summary>
    public bool IsUnderground => m_train != null && (m_train.State & TeleportStates) != 0;

    /// <summary>
    /// Network-synced reference. Only SetDrone changes it on the server; OnDeserialize replaces it
    /// on clients.
    /// </summary>
    private NetworkReference<HelperDrone> m_drone = null;

    [Display(130)]
    protected string DroneState {
        get {
            if (!TryGetDrone(out var drone)) return "-";
            return drone.CurrentState.ToString();
        }
    }

    [Display(136)]
    protected bool DroneHasDestination => TryGetDrone(out var drone) && drone.HasDestination;

    private void Awake() {
        m_animation.Notifications.Register(this);

        m_module.StateChanged += OnModuleStateChanged;

        // Both spawn and despawn rebuild the drone's observers for that connection, so the drone's
        // visibility follows the module's.
        netIdentity.OnClientSpawn += UpdateDroneObservers;
        netIdentity.OnClientDespawn += UpdateDroneObservers;

        m_drillship = GetComponentInParent<Drillship>();
        // Only a TrainWagons drillship supplies a train. Otherwise m_train stays null and no train
        // events are received.
        if (m_drillship is TrainWagons wagons) {
            m_train = wagons.Train;
            m_train.TrainStateChanged += OnTrainStateChanged;
        }
    }

    private void OnDestroy() {
        // On the server, a drone that is away from the module when the module is destroyed is
        // detached from it.
        if (NetworkServer.active && TryGetDrone(out var drone) && drone.AtModule == false) {
            SetDrone(null);
        }

        netIdentity.OnClientSpawn -= UpdateDroneObservers;
        netIdentity.OnClientDespawn -= UpdateDroneObservers;

        m_animation.Notifications.Unregister(this);

        m_module.StateChanged -= OnModuleStateChanged;

        if (m_train != null) {
            m_train.TrainStateChanged -= OnTrainStateChanged;
        }
    }

    private void OnEnable() {
        m_drillship.RegisterSystem(this);

        RefreshState();
    }

    private void OnDisable() {
        // A drone still docked is forced to Ready before the module packs up.
        if (TryGetDrone(out var drone) && drone.AtModule) {
            drone.ForceState(HelperDroneState.Ready);
        }

        // Briefly enables the animator and steps it by a tiny time so the packed pose is applied
        // at once, even if the animator was disabled. Its previous enabled state is then restored.
        if (m_animation.Animator.gameObject.activeInHierarchy) {
            var wasEnabled = m_animation.Animator.enabled;
            m_animation.Animator.enabled = true;
            m_animation.SetState(false);
            m_animation.Animator.Update(0.001f);
            m_animation.Animator.enabled = wasEnabled;
        }

        m_drillship.UnregisterSystem(this);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState) {
        // The drone reference is the only synced data, and it is written on every serialize.
        m_drone.Serialize(writer);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        m_drone.Deserialize(reader);
        RaiseDroneStateChanged(this);
    }

    private void RefreshState() {
        if (TryGetDrone(out var drone)) {
            drone.EvaluateState();
            // A drone that is out of the module needs the module shown deployed, set instantly
            // with no transition.
            if (!drone.AtModule) {
                m_animation.SetState(true);
            }
        }
    }

    private void OnTrainStateChanged() {
        if (IsUnderground && TryGetDrone(out var drone)) {
            drone.EvaluateState();
        }
    }

    public void SetDeployState(bool isDeployed, bool instant = false) {
        // A module that is closing or closed ignores deploy requests.
        if (m_module.TargetState == PackableState.Closed) {
            return;
        }

        if (instant) {
            m_animation.SetState(isDeployed);
            return;
        }

        m_animation.TransitionTo(isDeployed);
    }

    private void OnModuleStateChanged(bool targetStateChanged) {
        if (m_module.TargetState == PackableState.Closed) {
            // Relies on the order of the drone state enum. Only states after Loading are recalled,
            // and the module is retracted either way.
            if (NetworkServer.active && TryGetDrone(out var drone) && drone.CurrentState > HelperDroneState.Loading) {
                drone.Return();
            }
            m_animation.TransitionTo(false);
        }
    }

    private void UpdateDroneObservers(NetworkIdentity identity, NetworkConnection connection) {
        if (NetworkServer.active && TryGetDrone(out var drone)) {
            drone.netIdentity.RebuildObserver(connection);
        }
    }

    public void SetDrone(HelperDrone value) {
        // Clients never assign drones. Assigning the current drone again does nothing and raises
        // no event.
        if (!NetworkServer.active || m_drone == value) {
            return;
        }

        if (m_drone != null) {
            // The previous drone is told it has lost its module before the new one is set.
            m_drone.Value.OnDroneAssigned(null);
            m_drone = null;
        }

        if (value != null) {
            if (value.Module != null) {
                // A drone can belong to only one module, so it is taken from its old module, and
                // that module is marked dirty so clients see it lose the drone.
                value.Module.m_drone = null;
                value.Module.SetDirtyBit(uint.MaxValue);
            }

            m_drone = value;
            value.OnDroneAssigned(this);
        }

        RaiseDroneStateChanged(this);
        SetDirtyBit(uint.MaxValue);
    }

    private bool TryGetDrone(out HelperDrone drone) {
        // The second check also rejects a drone object that Unity has destroyed while the
        // reference still resolves to it.
        return m_drone.TryGetValue(out drone) && drone != null;
    }

    public static void RaiseDroneStateChanged(HelperDroneModule module) {
        module.DroneStateChanged?.Invoke(module.Drone);
    }

    /// <summary>
    /// Called for timeline notifications of the deploy animation, so the drone re-evaluates its
    /// state at marked points in the animation.
    /// </summary>
    public void OnNotify(Playable origin, INotification notification, object context) {
        if (TryGetDrone(out var drone)) {
            drone.EvaluateState();
        }
    }

    public void PostLoad() {
        RefreshState();
    }
}
