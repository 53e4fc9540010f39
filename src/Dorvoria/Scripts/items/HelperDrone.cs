/*
 * Runs a server-driven state machine for a drone that sits in a host module, deploys from it,
 * travels out, surfaces at a placement, works, then goes underground and travels back to be
 * loaded. EvaluateState picks the next state from the current one, the module's packed, deployed
 * and underground flags, the timer routine and whether a destination is set. SetState stops the
 * timer and runs OnStateEnter, which reparents, shows or hides the drone, arms the state's timer
 * and drives the animator. SetState then raises StateChanged and the module event and marks the
 * state dirty. OnSerialize and OnDeserialize replicate state, destination, placement and module
 * with dirty bits 1, 2, 4 and 8. Clients apply received states through SetState but never start
 * timers or transitions.
 */
using UnityEngine;
using UnityEngine.Networking;
using Utility;
using static Utility.AnimatorUtility;

/// <summary>
/// Launchable drone that performs small jobs
/// </summary>
public class HelperDrone : ItemObject, IAnimatorProvider,
    IPersistentBehaviourLateLoad<DataHelperDrone>,
    IPersistentBehaviourPostLoad
{
    #region Fields

    /// <summary>
    /// Duration of the Traveling state. Changing it at runtime needs SetupTime, because the cached
    /// wait is built from it.
    /// </summary>
    [SerializeField]
    [Tooltip("Travel time of the drone")]
    private float m_travelTime = 1.5f;
    [SerializeField]
    [Tooltip("Duration of the animation when going to surface at destination")]
    private float m_surfaceDuration = 1f;
    [SerializeField]
    [Tooltip("Duration of the animation when going underground at destination")]
    private float m_undergroundDuration = 1f;
    /// <summary>
    /// Used by GetStateDuration for Deploying and Loading only while the module cannot be resolved,
    /// e.g. on a client before the module reference has synced.
    /// </summary>
    [SerializeField]
    [Tooltip("Estimated time for deploy / load animation for clients when module is not synced to client")]
    private float m_deployLoadDurationEstimate = 4;

    [NotNull]
    [SerializeField]
    private Target m_target = null;
    /// <summary>
    /// Exposed for the NavMesh query in HelperDroneAdjustPlacement, together with the area mask
    /// below.
    /// </summary>
    [SerializeField]
    [NavMeshAgentId, Tooltip("NavMesh AgentId used when looking for surface position")]
    private int m_agentId = 0;
    [SerializeField]
    [NavMeshAreaMask, Tooltip("NavMesh AreaMask used when looking for surface position")]
    private int m_areaMask = 0;

    [NotNull]
    [SerializeField]
    private Animator m_animator = null;
    [NotNull]
    [SerializeField, Tooltip("Object enabled when drone is visible")]
    private GameObject m_visible = null;

    [NotNull]
    [SerializeField]
    private Sprite m_hudIcon = null;
    [SerializeField]
    private Texture2D m_cursor = null;

    // State
    private HelperDroneState m_state;
    /// <summary>
    /// Replicated with dirty bit 8. A null reference with no destination keeps ReturnHome false.
    /// </summary>
    private NetworkReference<HelperDroneModule> m_module;
    /// <summary>
    /// Replicated with dirty bit 2. The has-destination flag travels in the header byte with the
    /// state instead.
    /// </summary>
    private VerticalPlacement m_destination;
    private bool m_hasDestination;
    /// <summary>
    /// While false, Working never ends by itself, even when the drone is returning or the
    /// destination has moved.
    /// </summary>
    private bool m_canInterruptWork = true;
    /// <summary>
    /// The Working state arms no timer, so this value only feeds GetStateDuration and progress
    /// reporting.
    /// </summary>
    private float m_workDuration;
    /// <summary>
    /// Time.timeAsDouble at the last SetState, on server and clients alike. GetProgress measures
    /// elapsed time against it.
    /// </summary>
    private double m_stateStart;

    // Timer
    private Routine m_timerRoutine;
    /// <summary>
    /// Cached WaitForSeconds objects rebuilt by SetupTime. SetTimer hands them to the routine for
    /// the timed states.
    /// </summary>
    private YieldInstruction m_waitTravel;
    private YieldInstruction m_waitSurface;
    private YieldInstruction m_waitUnderground;

    #endregion

    #region Properties

    public Target Target => m_target;

    public int AgentId => m_agentId;
    public int AreaMask => m_areaMask;

    public Animator Animator => m_animator;

    public Sprite HudIcon => m_hudIcon;
    public Texture2D Cursor => m_cursor;

    [Display(91)]
    public HelperDroneState CurrentState => m_state;

    [DisplayPlay(97)]
    protected float Progress => GetProgress(out _);

    /// <summary>
    /// Host module
    /// </summary>
    public HelperDroneModule Module => (HelperDroneModule)m_module;

    /// <summary>
    /// Target destination
    /// </summary>
    public VerticalPlacement Destination => m_destination;

    /// <summary>
    /// Set true to set a destination for the drone
    /// </summary>
    public bool HasDestination
    {
        get => m_hasDestination;
        private set
        {
            // Setting the flag marks bit 1 on the server, because it is serialized in the same
            // header as the state.
            m_hasDestination = value;
            if (NetworkServer.active)
                SetDirtyBit(1u);
        }
    }

    /// <summary>
    /// Whether drone can go back if destination is not reached
    /// </summary>
    public bool CanInterruptWork
    {
        get => m_canInterruptWork;
        set
        {
            // Re-evaluates only on a real change, which lets a Working drone leave as soon as
            // interruption is allowed again.
            if (m_canInterruptWork != value)
            {
                m_canInterruptWork = value;
                EvaluateState();
            }
        }
    }

    /// <summary>
    /// How long the drone will work at destination
    /// </summary>
    public float WorkTime
    {
        get => m_workDuration;
        set => m_workDuration = value;
    }

    /// <summary>
    /// Whether drone is at destination
    /// </summary>
    public bool AtDestination => m_destination.Position.NearEqual(transform.position);

    /// <summary>
    /// Whether drone is returning home
    /// </summary>
    public bool ReturnHome => !m_hasDestination && m_module != (HelperDroneModule)null;

    /// <summary>
    /// Enumerate instances
    /// </summary>
    public static OrderedHashSet<HelperDrone>.Reader Instances => TrackingHandler<HelperDrone>.Instances;

    /// <summary>
    /// Whether drone is in the module (ready, deploying or loading)
    /// </summary>
    public bool AtModule => m_state == HelperDroneState.Ready || m_state == HelperDroneState.Deploying || m_state == HelperDroneState.Loading;

    /// <summary>
    /// Raised after every SetState, on clients as well, once the new state's parent, visibility and
    /// placement are applied.
    /// </summary>
    public event System.Action StateChanged;

    #endregion

    #region Methods

    // Life
    private void OnValidate() => SetupTime();

    // Unity Messages
    protected override void Awake()
    {
        base.Awake();

        SetupTime();
        // EvaluateState is handed to the routine together with the travel wait. Timed states
        // restart the routine through SetTimer and test IsRunning before moving on.
        m_timerRoutine = new Routine(this, EvaluateState, m_waitTravel);
    }
    private void Start()
    {
        // Only the server spawns the object; clients receive it through networking.
        if (NetworkServer.active)
            NetworkServer.Spawn(netIdentity);
    }
    private void OnEnable()
    {
        TrackingHandler<HelperDrone>.AddInstance(this);
    }
    private void OnDisable()
    {
        TrackingHandler<HelperDrone>.RemoveInstance(this);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Dirty bits: 1 carries state and has-destination, 2 the destination, 4 the current
        // transform placement and 8 the module reference. The initial state sends everything.
        bool syncState = initialState || (syncVarDirtyBits & 1u) != 0u;
        bool syncDestination = initialState || (syncVarDirtyBits & 2u) != 0u;
        bool syncPlacement = initialState || (syncVarDirtyBits & 4u) != 0u;
        bool syncModule = initialState || (syncVarDirtyBits & 8u) != 0u;

        // Four sync flags, the has-destination flag and a 3-bit state fill exactly one byte, so
        // state values must stay below 8.
        SmallBitFieldBuffer header = new SmallBitFieldBuffer();
        header.Write(syncState);
        header.Write(syncDestination);
        header.Write(syncPlacement);
        header.Write(syncModule);
        header.Write(m_hasDestination);
        header.Write((byte)m_state, 3);

        writer.WriteByte((byte)header.BitField.Bits);
        // The team id is written unconditionally, outside the flags, so every update carries it.
        writer.WriteByte((byte)m_target.Team.TeamId);

        if (syncDestination)
            m_destination.Serialize(writer);

        if (syncPlacement)
        {
            // Placement is read from the live transform, not from the destination.
            VerticalPlacement placement = new VerticalPlacement(transform);
            placement.Serialize(writer);
        }
        if (syncModule)
            m_module.Serialize(writer);

        return true;
    }
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // Reads must mirror the write order in OnSerialize exactly.
        SmallBitFieldBuffer header = new SmallBitFieldBuffer(reader.ReadByte());
        bool readState = header.Read();
        bool readDestination = header.Read();
        bool readPlacement = header.Read();
        bool readModule = header.Read();
        // Applied on every update, since the flag is always present in the header.
        m_hasDestination = header.Read();
        HelperDroneState state = (HelperDroneState)header.Read(3);
        TeamId teamId = (TeamId)reader.ReadByte();

        m_target.Team.SetTeam(teamId);

        if (readDestination)
            m_destination = VerticalPlacement.Deserialize(reader);

        if (readPlacement)
            VerticalPlacement.Deserialize(reader).Transform.AssignTo(transform);

        if (readModule)
            m_module.Deserialize(reader);

        // The state is applied last so OnStateEnter sees the freshly read destination, placement
        // and module.
        if (readState)
            SetState(state);
    }

    public override bool OnCheckObserver(NetworkConnection conn, bool currentlyVisible)
    {
        // A client observing the host module also observes the drone; otherwise the base rule
        // decides.
        return TryGetModule(out HelperDroneModule module) && module.netIdentity.HasObserver(conn) ||
               base.OnCheckObserver(conn, currentlyVisible);
    }

    /// <summary>
    /// Call after setting any durations
    /// </summary>
    private void SetupTime()
    {
        m_waitTravel = new WaitForSeconds(m_travelTime);
        m_waitSurface = new WaitForSeconds(m_surfaceDuration);
        m_waitUnderground = new WaitForSeconds(m_undergroundDuration);
    }
    /// <summary>
    /// Get current animation progress. Animation progress can be different than state timer progress because when
    /// animation for module is not present, client can estimate time incorrectly. Thus how the values are calculated.
    /// </summary>
    public float GetProgress(out float duration)
    {
        if (TryGetModule(out HelperDroneModule module))
        {
            // While the module animation runs, its clock gives the progress. A reversed animation
            // inverts it, e.g. time 1 of 4 at negative speed gives 1 - 0.25 = 0.75.
            if (m_state == HelperDroneState.Loading || m_state == HelperDroneState.Deploying)
            {
                bool forwards = module.Animation.Speed > 0;
                double time = module.Animation.Time;
                duration = (float)module.Animation.Duration;
                float progress = Mathf.Clamp01((float)time / duration);
                return forwards ? progress : 1.0f - progress;
            }
        }
        // Otherwise the value is elapsed state time over the state duration, e.g. 0.75 s into a
        // 1.5 s trip gives 0.5. Zero-length states such as Ready report 0.
        duration = GetStateDuration(m_state);
        return duration > 0f ? Mathf.Clamp01((float)(Time.timeAsDouble - m_stateStart) / duration) : 0f;
    }
    /// <summary>
    /// Get duration of state
    /// </summary>
    public float GetStateDuration(HelperDroneState state)
    {
        switch (state)
        {
            case HelperDroneState.Ready:
                return 0f;
            case HelperDroneState.Deploying:
                // The module's own enable and disable durations are preferred; the estimate is
                // used only without a module.
                return TryGetModule(out HelperDroneModule moduleDeploy) ? moduleDeploy.Animation.EnableDuration : m_deployLoadDurationEstimate;
            case HelperDroneState.Loading:
                return TryGetModule(out HelperDroneModule moduleLoad) ? moduleLoad.Animation.DisableDuration : m_deployLoadDurationEstimate;
            case HelperDroneState.Traveling:
                return m_travelTime;
            case HelperDroneState.GoingSurface:
                return m_surfaceDuration;
            case HelperDroneState.GoingUnderground:
                return m_undergroundDuration;
            case HelperDroneState.Working:
            // Working and any unlisted state report the configured work time.
            default:
                return m_workDuration;
        }
    }


    /// <summary>
    /// Server only, disconnect all references from module
    /// </summary>
    public void DisconnectFromModule()
    {
        // Only the module side is told to drop the drone; clients and module-less drones do
        // nothing.
        if (NetworkServer.active && TryGetModule(out HelperDroneModule module))
            module.SetDrone(null);
    }
    /// <summary>
    /// Deploy drone to destination and start working
    /// </summary>
    public void Deploy(in VerticalPlacement destination)
    {
        if (!NetworkServer.active)
            return;

        m_destination = destination;
        // The setter marks bit 1. Bit 2 for the destination is marked after evaluation.
        HasDestination = true;

        // From Ready with a packed module, this starts Deploying at once; in other states it only
        // takes effect at the next timed step.
        EvaluateState();
        SetDirtyBit(2u);
    }
    /// <summary>
    /// Return drone
    /// </summary>
    [Button(ButtonFlags.InPlayMode, Order = 337)]
    public void Return()
    {
        if (!NetworkServer.active)
            return;

        HasDestination = false;
        EvaluateState();
    }

    public void EvaluateState()
    {
        // Runs on clients too, so the module's deploy animation follows replicated states before
        // the server-only check.
        UpdateModuleAnimation();

        if (!NetworkServer.active)
            return;

        if (!isActiveAndEnabled)
            return;
        // HasValidState destroys the drone when the module is missing in any state up to Loading,
        // so the first three cases use the module without a null check.
        if (!HasValidState())
            return;

        HelperDroneModule module = m_module.Value;
        switch (m_state)
        {
            case HelperDroneState.Ready:
                // Ready leaves only when the module is packed and a destination is pending.
                if (module.isActiveAndEnabled && module.IsPacked)
                {
                    if (m_hasDestination)
                    {
                        SetState(HelperDroneState.Deploying);
                        return;
                    }
                }
                break;
            case HelperDroneState.Deploying:
                if (module.isActiveAndEnabled && module.IsDeployed)
                {
                    // If Return came in during deployment, the drone is loaded straight back
                    // instead of leaving.
                    if (ReturnHome)
                        SetState(HelperDroneState.Loading);
                    else
                        SetState(HelperDroneState.Traveling);
                    return;
                }
                break;
            case HelperDroneState.Loading:
                if (module.isActiveAndEnabled && module.IsPacked)
                {
                    // Ready is entered first so its attach step and listeners run, then the drone
                    // redeploys at once if a new destination arrived.
                    SetState(HelperDroneState.Ready);
                    if (!ReturnHome)
                        SetState(HelperDroneState.Deploying);
                    return;
                }
                break;
            case HelperDroneState.Traveling:
                if (!m_timerRoutine.IsRunning)
                {
                    // Once the travel timer ends, a drone with a destination, or with no module to
                    // return to, surfaces.
                    if (m_hasDestination || module == null)
                        SetState(HelperDroneState.GoingSurface);
                    else
                    {
                        // A returning drone loads into a deployed module or goes Ready at an
                        // underground module. Otherwise it stays in Traveling with no timer until
                        // a later EvaluateState call.
                        if (module.isActiveAndEnabled && module.IsDeployed)
                            SetState(HelperDroneState.Loading);
                        else if (module.IsUnderground)
                            SetState(HelperDroneState.Ready);
                        
                        return;
                    }
                }
                break;
            case HelperDroneState.GoingSurface:
                if (!m_timerRoutine.IsRunning)
                {
                    // After surfacing, a recalled drone or one whose destination has moved dives
                    // again; otherwise it starts Working.
                    if (ReturnHome || !AtDestination)
                        SetState(HelperDroneState.GoingUnderground);
                    else
                        SetState(HelperDroneState.Working);
                    return;
                }
                break;
            case HelperDroneState.GoingUnderground:
                if (!m_timerRoutine.IsRunning)
                {
                    // Underground, the drone travels when it must go elsewhere or home. If it is
                    // still at the destination and not recalled, it surfaces again.
                    if (ReturnHome || !AtDestination)
                        SetState(HelperDroneState.Traveling);
                    else
                        SetState(HelperDroneState.GoingSurface);
                    return;
                }
                break;
            case HelperDroneState.Working:
                // Working has no timer, so the work time is not enforced here; only a recall or a
                // new destination ends it, and only when interruption is allowed.
                if (CanInterruptWork && (ReturnHome || !AtDestination))
                    SetState(HelperDroneState.GoingUnderground);
                break;
        }
    }
    /// <summary>
    /// Force state to a value, for testing
    /// </summary>
    public void ForceState(HelperDroneState state) => SetState(state);

    private void SetState(HelperDroneState state)
    {
        // Stops the previous state's wait so it cannot call EvaluateState after the state has
        // changed.
        m_timerRoutine.Stop();

        m_state = state;
        m_stateStart = Time.timeAsDouble;
        // Enter logic runs before the events, so listeners such as the placement adjuster see the
        // new transform and timer.
        OnStateEnter();

        StateChanged?.Invoke();
        if (TryGetModule(out HelperDroneModule module))
            HelperDroneModule.RaiseDroneStateChanged(module);

        SetDirtyBit(1u);
        // Observers are rebuilt because OnCheckObserver depends on the module link, which can
        // change with the state.
        netIdentity.RebuildObservers();
    }
    private void OnStateEnter()
    {
        switch (m_state)
        {
            case HelperDroneState.Ready:
                // Ready means hidden inside the module, with the module's deploy state reset to
                // packed.
                SetModuleAttached(false, false);
                break;
            case HelperDroneState.Deploying:
                SetModuleAttached(false, true);
                break;
            case HelperDroneState.Loading:
                SetModuleAttached(true, true);
                break;
            case HelperDroneState.Traveling:
                // Hidden while traveling; only the timer advances the trip.
                SetModuleDetached(false);
                SetTimer(m_waitTravel);
                break;
            case HelperDroneState.GoingSurface:
                SetModuleDetached(true);
                SetTimer(m_waitSurface);
                // Snaps to the destination and marks bit 4 so clients receive the placement. The
                // animator gets the surface duration to match the timer.
                m_destination.Transform.AssignTo(transform);
                m_animator.SetFloat(AnimatorHash.SurfaceDuration, m_surfaceDuration);
                SetDirtyBit(4u);
                break;
            case HelperDroneState.GoingUnderground:
                SetModuleDetached(true);
                m_animator.SetFloat(AnimatorHash.UndergroundDuration, m_undergroundDuration);
                SetTimer(m_waitUnderground);
                break;
            default:
                // Working and any other state: visible and unparented, with no timer.
                SetModuleDetached(true);
                break;
        }
        // The animator's State parameter is the enum value.
        m_animator.SetInteger(AnimatorHash.State, (byte)m_state);

        UpdateModuleAnimation();
    }
    /// <summary>
    /// Parents the drone to the module pivot with identity local transform and adopts the module's
    /// team. Without a module it is unparented and hidden.
    /// </summary>
    private void SetModuleAttached(bool initialDeployState, bool visible)
    {
        if (TryGetModule(out HelperDroneModule module))
        {
            module.SetDeployState(initialDeployState, true);

            transform.SetParent(module.Pivot);
            transform.localScale = Vector3.one;
            transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            m_visible.SetActive(visible);

            m_target.Team.SetTeam(module.Target.Team.TeamId);
        }
        else
        {
            transform.SetParent(null);
            transform.localScale = Vector3.one;
            m_visible.SetActive(false);
        }
    }
    private void SetModuleDetached(bool visible)
    {
        transform.SetParent(null);
        m_visible.SetActive(visible);
    }
    private void SetTimer(YieldInstruction yieldInstruction)
    {
        // Timers run only on the server; clients follow the replicated states.
        if (NetworkServer.active)
            m_timerRoutine.Restart(null, yieldInstruction);
    }
    private void UpdateModuleAnimation()
    {
        // The module shows deployed in every state except Ready and Loading.
        if (TryGetModule(out HelperDroneModule module) && module.isActiveAndEnabled)
            module.SetDeployState(m_state != HelperDroneState.Ready && m_state != HelperDroneState.Loading, false);
    }
    private bool HasValidState()
    {
        // The implicit bool treats a destroyed module as missing. Being in the module without one
        // destroys the drone and blocks evaluation.
        if (!m_module.Value && m_state <= HelperDroneState.Loading)
        {
            Destroy(gameObject);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Try to get host module.<br/>
    /// When drone is still initializing, it is possible that module is not synced yet
    /// </summary>
    public bool TryGetModule(out HelperDroneModule module) => m_module.TryGetValue(out module) && module;
    /// <summary>
    /// Server only. Passing null clears the link. The current state is re-entered afterwards so the
    /// drone is reattached, parented and replicated with the new module.
    /// </summary>
    internal void OnDroneAssigned(HelperDroneModule module)
    {
        if (!NetworkServer.active)
            return;
        if (m_module == module)
            return;

        if (m_module != (HelperDroneModule)null)
            m_module = (HelperDroneModule)null;
        if (module)
        {
            m_module = module;
            m_target.Team.SetTeam((TeamId)module.Target.Team);
        }

        SetDirtyBit(8u);
        SetState(CurrentState);
    }

    void IPersistentBehaviourBase<DataHelperDrone>.Save(DataHelperDrone data)
    {
        data.State = (byte)m_state;
        data.Destination = m_destination;
        data.HasDestination = m_hasDestination;
        data.OwnerModule = m_module.Value.SaveReference();
    }
    void IPersistentBehaviourLateLoad<DataHelperDrone>.LateLoad(DataHelperDrone data)
    {
        // Fields are restored without SetState. PostLoad re-enters the state once references are
        // resolved, or destroys a module-bound drone whose module did not load.
        m_state = (HelperDroneState)data.State;
        m_destination = data.Destination;
        m_hasDestination = data.HasDestination;

        HelperDroneModule module = data.OwnerModule.LoadReference<HelperDroneModule>();
        if (module)
        {
            module.SetDrone(this);
        }
    }
    void IPersistentBehaviourPostLoad.PostLoad()
    {
        if (HasValidState())
            SetState(m_state);
    }

    #endregion
}
