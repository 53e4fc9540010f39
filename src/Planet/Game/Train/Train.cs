/*
 * Drives a networked train through five phases (deploy, pack, surface, underground and travel)
 * using two lookup tables. Each play-mode frame, an unfinished train runs its state's update
 * function from m_stateMachine. When that function returns true, the matching m_stateTransitions
 * entry picks the next state through SetState, which claims or releases the landing site, places
 * the transform and sets the start or end path position. Every state and position write goes
 * through WriteStateAndPosition, which clamps the position, sends an RPC to clients and raises the
 * change events. Travel pose and level are replicated through OnSerialize and dirty bits, and the
 * same fields are saved and restored by the persistence hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

[ExecuteInEditMode]
public class Train : NetworkBehaviour, IPersistentBehaviourLateLoad<DataTrain>, IPersistentBehaviourPostLoad
{
    /// <summary>
    /// Returns a new TrackingInfo instance on every access; nothing is cached.
    /// </summary>
    public static TrackingInfo<Train> Tracking => new();

    /// <summary>
    /// Fed to m_path.Update whenever the path is rebuilt; its ExtraStartingLength also sets
    /// SurfaceCancelPosition.
    /// </summary>
    [SerializeField]
    [Tooltip("The path on which the train moves")]
    [FormerlySerializedAs("m_path")]
    TrainPathParameters m_pathParameters = TrainPathParameters.Default;
    /// <summary>
    /// ValidateState replaces any value that has no entry in m_stateMachine with a finished Travel
    /// state.
    /// </summary>
    [SerializeField, EnumFlag]
    [Tooltip("Current train state")]
    TrainState m_state = TrainState.Deploy;
    [SerializeField, NotNull]
    TrainWagons m_wagons = null!;
    [SerializeField, NotNull]
    TrainUpgrades m_upgrades = null!;
    [SerializeField, NotNull]
    TrainTravel m_travel = null!;
    [SerializeField]
    [Tooltip("Maximum distance from landing site for train to be able to go to surface automatically")]
    float m_maxSurfaceDistance = 100.0f;

    /// <summary>
    /// While true, Update does not run the state function; Go then advances to the next state.
    /// </summary>
    [SerializeField]
    [Tooltip("True when train is not moving")]
    bool m_hasFinished = false;
    /// <summary>
    /// Outside Travel the train claims this site by setting its Train to this train;
    /// FreeLandingSite releases it only if this train holds it.
    /// </summary>
    [SerializeField]
    [Tooltip("Landing site at which is the train currently located, it can be on surface or underground")]
    LandingSite m_location = null!;
    /// <summary>
    /// Horizontal (XZ) position on the map: copied from the transform in non-Travel states and from
    /// the travel component while travelling.
    /// </summary>
    [SerializeField]
    Vector2 m_travelPosition;
    [SerializeField]
    int m_travelLevel;
    [SerializeField]
    Vector2 m_travelHeading;
    /// <summary>
    /// Valid range depends on the state (see GetPositionRange): Surface runs from
    /// Path.StartPosition to 0, Underground from 0 to Path.EndPosition, Travel is pinned at
    /// EndPosition, and Deploy and Pack sit at 0.
    /// </summary>
    [SerializeField]
    [Tooltip("Train position in meters on the path, positive values are going underground, negative values are surfacing")]
    float m_position;
    /// <summary>
    /// A null or non-LandingSite target makes the train aim for the underground point
    /// m_travelTarget instead of a surface site.
    /// </summary>
    [SerializeField]
    [Tooltip("Target LandingSite, train will travel there.")]
    ITrainTarget m_target = null!;
    [SerializeField]
    Vector2 m_travelTarget;
    TrainPath m_path = new();

    LandingSite m_closestLandingSite = null!;

    /// <summary>
    /// m_stateChanged is raised on every state or finished-flag change and on each
    /// ValidatePosition; m_positionChanged is raised whenever the path position or state changes.
    /// </summary>
    readonly InvocationActionList m_stateChanged = new(128);
    readonly InvocationActionList m_positionChanged = new(8);
    readonly InvocationActionList m_landingSiteBlocked = new(4);

    bool m_isFunctional = true;

    /// <summary>
    /// Each static RpcCall forwards a received call to the instance method on the target component;
    /// the tuple items map in order onto that method's parameters.
    /// </summary>
    static readonly RpcCall<Train, GUID, Vector2> m_rpcSetTarget = new((comp, data) => comp.OnRpcSetTarget(data.Item1, data.Item2), true, 0, 0);
    static readonly RpcCall<Train, GUID, TrainState, bool, float> m_rpcWriteState = new((comp, data) => comp.OnRpcWriteStateAndPosition(data.Item1, data.Item2, data.Item3, data.Item4), true, 0, 0);
    static readonly RpcCall<Train> m_rpcLandingSiteOccupied = new((comp, data) => comp.OnRpcLandingSiteOccupied(), true, 0, 0);

    /// <summary>
    /// Each update function advances its phase for one frame and returns true once the phase is
    /// complete.
    /// </summary>
    static readonly Dictionary<TrainState, Func<Train, bool>> m_stateMachine = new(EnumComparer<TrainState>.Default)
    {
        [TrainState.Deploy] = s => s.StateDeploy(),
        [TrainState.Pack] = s => s.StatePack(),
        [TrainState.Surface] = s => s.StateSurface(),
        [TrainState.Underground] = s => s.StateUnderground(),
        [TrainState.Travel] = s => s.StateTravel(),
    };

    /// <summary>
    /// Each transition picks the next state after its update function returns true, or when Go is
    /// called on a finished train.
    /// </summary>
    static readonly Dictionary<TrainState, Action<Train>> m_stateTransitions = new(EnumComparer<TrainState>.Default)
    {
        [TrainState.Deploy] = s => s.StateDeployFinished(),
        [TrainState.Pack] = s => s.StatePackFinished(),
        [TrainState.Surface] = s => s.StateSurfaceFinished(),
        [TrainState.Underground] = s => s.StateUndergroundFinished(),
        [TrainState.Travel] = s => s.StateTravelFinished(),
    };

    public event Action TrainStateChanged
    {
        add => m_stateChanged.Subscribe(value);
        remove => m_stateChanged.Unsubscribe(value);
    }
    public event Action PositionChanged
    {
        add => m_positionChanged.Subscribe(value);
        remove => m_positionChanged.Unsubscribe(value);
    }
    public event Action LandingSiteBlocked
    {
        add => m_landingSiteBlocked.Subscribe(value);
        remove => m_landingSiteBlocked.Unsubscribe(value);
    }
    public TrainPath Path => m_path;
    [Display]
    public float Length => m_path.TrainLength;
    /// <summary>
    /// Surface speed from the track upgrade, scaled by the developer multiplier; the underground
    /// phase also moves at this speed.
    /// </summary>
    public float Speed => m_upgrades.Tracks.SurfaceMovementSpeed * DevSettings.Instance.SurfaceSpeed;
    public float UndergroundSpeed => m_upgrades.Tracks.UndergroundMovementSpeed * DevSettings.Instance.UndergroundSpeed;

    public TrainState State => m_state;
    public float Position => m_position;
    public LandingSite Location => m_location;
    public LandingSite ClosestLandingSite => m_closestLandingSite;
    /// <summary>
    /// Squared-distance test. For example, with m_maxSurfaceDistance 100 the limit is 10000; a site
    /// offset by (60, 80) gives exactly 10000, which is not less, so surfacing is refused.
    /// </summary>
    public bool CanSurface => m_closestLandingSite != null && (m_closestLandingSite.TravelPosition - m_travelPosition).sqrMagnitude < m_maxSurfaceDistance * m_maxSurfaceDistance;

    /// <summary>
    /// For example, StartPosition -50 with ExtraStartingLength 10 gives -40, so surfacing can be
    /// cancelled while the position is still below -40.
    /// </summary>
    public float SurfaceCancelPosition => m_path.StartPosition + m_pathParameters.ExtraStartingLength;

    [Display]
    public bool CanCancelSurface => Position < SurfaceCancelPosition;

    public Vector2 TravelPosition => m_travelPosition;
    public Vector2 TravelHeading => m_travelHeading;

    /// <summary>
    /// The setter marks every dirty bit so the next delta serialization carries the new level.
    /// </summary>
    public int TravelLevel
    {
        get => m_travelLevel;
        set
        {
            m_travelLevel = value;
            SetDirtyBit(0xFFFFFFFF);
        }
    }

    public TrainTravel Travel => m_travel;

    [DisplayPlay]
    string? DebugTravelAreas => m_travel.DebugAreas;

    /// <summary>
    /// Null when the train has no location.
    /// </summary>
    public CellNode? Node => m_location != null ? m_location.Node : null;
    
    [Display]
    public ITrainTarget Target => m_target;
    public Vector2 TravelTarget => m_travelTarget;

    /// <summary>
    /// True only for a target that is a LandingSite; point targets and a null target count as
    /// underground destinations.
    /// </summary>
    [Display]
    public bool TargetSurface => (m_target as LandingSite) != null;

    public bool IsFunctional
    {
        get => m_isFunctional;
        set => m_isFunctional = value;
    }

    public bool HasFinished => m_hasFinished;
    /// <summary>
    /// Every non-Travel state counts, including Underground, because in that state the train is
    /// still attached to its landing site.
    /// </summary>
    public bool IsOnSurface => m_state != TrainState.Travel;
    /// <summary>
    /// Also hides a surfacing train while its position is still inside the cancellable stretch.
    /// </summary>
    public bool IsVisibleOnSurface => m_state != TrainState.Travel && (m_state != TrainState.Surface || !CanCancelSurface);
    public TrainWagons Wagons => m_wagons;
    public TrainUpgrades Upgrades => m_upgrades;

    /// <summary>
    /// The travel component stays off until StateTravel places it at the stored pose and enables
    /// it.
    /// </summary>
    void Awake()
    {
        m_travel.enabled = false;
    }

    /// <summary>
    /// Only in edit mode and only on scene instances, so prefab assets and preview scenes are never
    /// re-placed.
    /// </summary>
    void OnValidate()
    {
        if (!Application.isPlaying && !gameObject.IsPrefabOrPreviewScene())
            ValidateState();
    }

    /// <summary>
    /// In play mode, jumps the wagon effect to its end: the deploy effect when in Deploy, otherwise
    /// the pack effect.
    /// </summary>
    void OnEnable()
    {
        m_path.Update(m_pathParameters);

        if (Application.isPlaying)
            Wagons.SetEffectTime(State == TrainState.Deploy, float.MaxValue);
    }

    /// <summary>
    /// Releases the site first so another train can claim it; a train disabled mid-deploy or
    /// mid-pack is left with the deploy effect at its end.
    /// </summary>
    void OnDisable()
    {
        FreeLandingSite();

        if (Application.isPlaying && !HasFinished)
        {
            if (State == TrainState.Deploy || State == TrainState.Pack)
                Wagons.SetEffectTime(true, float.MaxValue);
        }
    }

    void Update()
    {
        // In edit mode the path is rebuilt every frame from the site's minimums, and listeners are
        // told, so previews follow inspector edits.
        if (!Application.isPlaying)
        {
            m_path.MinimumDepth = m_location?.MinimumDepth ?? 0;
            m_path.MinimumSurfaceLength = m_location?.MinimumSurfaceLength ?? 0;
            m_path.Update(m_pathParameters);
            m_positionChanged.Invoke();
        }
        else
        {
            if (!m_hasFinished)
                ContinueState();
        }

        // Stops the navigation component whenever the train is not actively travelling.
        if (m_state != TrainState.Travel || m_hasFinished)
            m_travel.enabled = false;

        UpdateClosestLandingSite();
    }

    void OnDrawGizmos()
    {
        if (State == TrainState.Travel && Target != null)
        {
            var position = new Vector3(m_travelPosition.x, 0, m_travelPosition.y);
            Gizmos.color = Color.red;
            Gizmos.DrawLine(position, position + Vector3.up * 180);
            Gizmos.DrawCube(position, Vector3.one * 2);
        }
    }

    /// <summary>
    /// Uses an unlimited search radius, so the nearest site on the current level is taken however
    /// far away it is.
    /// </summary>
    void UpdateClosestLandingSite() => m_closestLandingSite = LandingSite.Find(m_travelPosition, m_travelLevel, float.MaxValue);

    /// <summary>
    /// An unknown state logs an error and the train does not advance.
    /// </summary>
    void ContinueState()
    {
        if (m_stateMachine.TryGetValue(m_state, out var func))
        {
            if (func(this))
                TransitionToNextState();
        }
        else
            Debug.LogErrorFormat(gameObject, "Invalid train state {0}, there's no state update function", m_state);
    }

    void TransitionToNextState()
    {
        if (m_stateTransitions.TryGetValue(m_state, out var func))
            func(this);
        else
            Debug.LogErrorFormat(gameObject, "Invalid train state {0}, there's no state transition function", m_state);
    }

    /// <summary>
    /// Travels to the target's own travel position and keeps the target so it can be notified on
    /// arrival.
    /// </summary>
    public void SetTarget(ITrainTarget target)
    {
        if (!IsServer())
            return;

        SetTarget(target, target.TravelPosition);
    }

    /// <summary>
    /// When targetSurface is false, the site's position is still the destination but the target is
    /// null, so the train stops underground there.
    /// </summary>
    public void SetTarget(LandingSite site, bool targetSurface)
    {
        if (!IsServer())
            return;

        SetTarget(targetSurface ? site : null, site.TravelPosition);
    }

    public void SetTarget(Vector2 undergroundPosition)
    {
        if (!IsServer())
            return;

        SetTarget(null, undergroundPosition);
    }

    /// <summary>
    /// Has no IsServer check so edit-mode buttons can use it; the RPC is only sent when running as
    /// server, and a null target is sent as the default GUID.
    /// </summary>
    void SetTarget(ITrainTarget? target, Vector2 travelTarget)
    {
        m_target = target;
        m_travelTarget = travelTarget;

        if (isServer)
            m_rpcSetTarget.CallRpc(this, target?.SceneId ?? default(GUID), travelTarget);
    }

    void OnRpcSetTarget(GUID target, Vector2 travelTarget)
    {
        // An empty or unknown id resolves to a null target through the null-conditional call.
        m_target = SceneObjectRuntimeIds.Get(target)?.GetComponent<ITrainTarget>();
        m_travelTarget = travelTarget;
    }

    public void SetLength(float length)
    {
        // Rebuilds the path only when the length actually differs.
        if (m_path.TrainLength != length)
            m_path.Update(m_pathParameters, length);
    }

    public void SetPosition(float pathPosition)
    {
        // Keeps the current state and finished flag; the position is still clamped and synced like
        // any other write.
        WriteStateAndPosition(m_state, m_hasFinished, pathPosition);
    }

    public void RaisePositionChanged()
    {
        m_positionChanged?.Invoke();
    }

    public void ResetState(TrainState state, bool hasFinished, float pathPosition)
    {
        if (!IsServer())
            return;

        WriteStateAndPosition(state, hasFinished, pathPosition);
    }

    void WriteStateAndPosition(TrainState state, bool hasFinished, float pathPosition)
    {
        // Clamps to the whole path. Per-state ranges are only enforced by SetState and
        // ValidatePosition.
        pathPosition = Mathf.Clamp(pathPosition, m_path.StartPosition, m_path.EndPosition);

        var positionChanged = m_position != pathPosition;
        // For example, a move from 5 to 30 differs by 25, so it is sent even with an unchanged
        // state. Smaller steps are not sent by RPC.
        var forceSync = Math.Abs(m_position - pathPosition) > 20; //forces sync when there is a large change in position.
        var stateChanged = m_state != state || m_hasFinished != hasFinished;

        m_position = pathPosition;
        m_state = state;
        m_hasFinished = hasFinished;

        // The RPC carries the location id so clients can resolve the site and place the train
        // before applying the state.
        if (isServer && (stateChanged || forceSync))
            m_rpcWriteState.CallRpc(this, m_location != null ? m_location.SceneId : GUID.Empty, state, hasFinished, pathPosition);
        
        // After Path.GetPoint runs with the train's transform, the transform's XZ becomes the
        // travel position and the returned point's XZ becomes the heading.
        if (state != TrainState.Travel)
        {
            Path.GetPoint(m_position, transform, out var point);
            m_travelPosition = transform.position.GetXZ();
            m_travelHeading = point.GetXZ();
        }

        // Effect time 0 restarts a new unfinished deploy or pack effect from the beginning; other
        // states snap the effect to its end.
        if (stateChanged)
        {
            SetEffectTime(0);
            m_stateChanged.Invoke();
        }

        if (positionChanged || stateChanged)
            m_positionChanged.Invoke();
    }

    [Button(ButtonFlags.EditMode)]
    void Editor_PreviousTarget()
    {
        // Cycles through landing sites; a site from another scene is ignored, while null is
        // accepted and clears the target. The travel target point is unchanged.
        var prev = LandingSite.FindNext(Target as LandingSite, -1);
        if (prev == null || prev.gameObject.scene == gameObject.scene)
            SetTarget(prev, m_travelTarget);
    }

    [Button(ButtonFlags.EditMode)]
    void Editor_NextTarget()
    {
        var next = LandingSite.FindNext(Target as LandingSite, 1);
        if (next == null || next.gameObject.scene == gameObject.scene)
            SetTarget(next, m_travelTarget);
    }

    [Button(ButtonFlags.EditMode)]
    void Editor_ClearTarget() => SetTarget(null, m_travelTarget);
    
    [GroupBreak]
    [Button(ButtonFlags.PlayMode, "Go")]
    public void Go()
    {
        // Acts only on a finished train, running the current state's transition to pick the next
        // phase.
        if (!IsServer())
            return;

        if (HasFinished)
            TransitionToNextState();
    }

    public void ContinueCurrentState()
    {
        if (!IsServer())
            return;

        // Clearing the finished flag makes Update run the current state's function again from the
        // same position.
        WriteStateAndPosition(m_state, false, m_position);
    }

    [Button(ButtonFlags.PlayMode)]
    public void Stop()
    {
        if (!IsServer())
            return;

        // An unfinished train in Surface or Deploy retargets its own site on the surface; in other
        // states it targets its current map point, which points Travel and Pack toward the
        // underground.
        if (!HasFinished)
        {
            if (m_state == TrainState.Surface || m_state == TrainState.Deploy)
                SetTarget(m_location, true);
            else
                SetTarget(m_travelPosition);
        }
    }

    [Button(ButtonFlags.PlayMode)]
    public void EmergencyExit()
    {
        if (!IsServer())
            return;

        // Targets the current site underground and advances. For example, a finished Deploy with a
        // null target fails the site match, so it packs; the pack transition then sends it
        // Underground.
        if (m_location != null)
        {
            SetTarget(m_location, false);
            Go();
        }
    }
    
    [Button(ButtonFlags.PlayMode)]
    public bool GoToSurface()
    {
        if (!IsServer())
            return false;

        // Refreshes the closest site first so CanSurface uses the current position; returns false
        // when not the server or too far away.
        UpdateClosestLandingSite();

        if (CanSurface)
        {
            SetTarget(ClosestLandingSite, true);
            Go();
            return true;
        }

        return false;
    }

    public void Teleport(LandingSite landingSite, TrainState state, bool hasFinished = false)
    {
        if (!IsServer())
            return;

        // Releases the old site before switching, so it does not stay claimed by this train.
        FreeLandingSite();

        m_location = landingSite;
        m_travelLevel = landingSite.IslandLevel;
        m_travelPosition = landingSite.TravelPosition;
        m_travelHeading = landingSite.transform.rotation.GetForward().GetXZ();

        m_travelTarget = m_travelPosition;

        // The site is targeted on the surface only for Deploy and Surface, so those phases end at
        // this site.
        SetTarget(landingSite, state == TrainState.Deploy || state == TrainState.Surface);
        SetState(state, hasFinished);

        SetDirtyBit(0xFFFFFFFF);
    }

    public void Teleport(TrainState state, bool hasFinished)
    {
        if (!IsServer())
            return;

        // Keeps the current location; only the state and its start or end position change.
        SetState(state, hasFinished);
    }
    
    [FixedSpace(true, 6), Button(ButtonFlags.EditMode)]
    void Editor_PreviousLocation()
    {
        // Cycles the location in edit mode and re-places the train through ValidateState.
        FreeLandingSite();
        m_location = LandingSite.FindNext(Location, -1);
        ValidateState();
    }

    [Button(ButtonFlags.EditMode)]
    void Editor_NextLocation()
    {
        FreeLandingSite();
        m_location = LandingSite.FindNext(Location, 1);
        ValidateState();
    }

    [GroupBreak]
    [Button(ButtonFlags.PlayMode)]
    void Editor_Surfacing()
    {
        UpdateClosestLandingSite();
        Teleport(Location ?? m_closestLandingSite, TrainState.Surface, false);
    }

    [Button(ButtonFlags.PlayMode)]
    void Editor_Deploying()
    {
        UpdateClosestLandingSite();
        // Teleports into Surface with this site as the surface target, then sets the position to
        // -2. The clamp keeps it inside the path, so surfacing ends within a few frames and moves
        // on to Deploy.
        Teleport(Location ?? m_closestLandingSite, TrainState.Surface, false);
        SetPosition(-2);
    }

    [Button(ButtonFlags.PlayMode)]
    void Editor_Packing()
    {
        UpdateClosestLandingSite();
        Teleport(Location ?? m_closestLandingSite, TrainState.Pack, false);
    }

    [Button(ButtonFlags.EditMode)]
    void Editor_Export() {}

    public static bool IsSurfaceState(TrainState state) => state != TrainState.Travel;

    /// <summary>
    /// A site is available when it is free or already held by this train.
    /// </summary>
    bool IsLandingSiteAvailable(LandingSite site) => site != null && (site.Train == null || site.Train == this);
 
    void SetState(TrainState state, bool hasFinished)
    {
        // Only runs while a network server is active, so clients never change state on their own.
        if (!NetworkServer.active)
            return;

        // A train that is not functional ignores a Pack request entirely.
        if (state == TrainState.Pack && !IsFunctional)
            return;

        // A non-Travel state on a site held by another train turns into a finished Travel, and
        // both clients and local listeners are told.
        if (state != TrainState.Travel && !IsLandingSiteAvailable(m_location))
        {
            state = TrainState.Travel;
            hasFinished = true;
            m_rpcLandingSiteOccupied.CallRpc(this);
            m_landingSiteBlocked.Invoke();
        }

        SetTrainTransform(state, hasFinished);

        var range = GetPositionRange(state);
        // Finished states start at the end of their range, unfinished ones at the start. For
        // example, an unfinished Surface starts at StartPosition, and a finished Underground sits
        // at EndPosition.
        WriteStateAndPosition(state, hasFinished, hasFinished ? range.y : range.x);
    }

    void FreeLandingSite()
    {
        if (m_location != null && m_location.Train == this)
            m_location.Train = null;
    }

    Vector2 GetPositionRange(TrainState state)
    {
        // Deploy and Pack fall through to the default (0, 0).
        return state switch
        {
            TrainState.Surface => new Vector2(Path.StartPosition, 0),
            TrainState.Travel => new Vector2(Path.EndPosition, Path.EndPosition),
            TrainState.Underground => new Vector2(0, Path.EndPosition),
            _ => new Vector2(0, 0)
        };
    }

    void SetTrainTransform(TrainState state, bool hasFinished)
    {
        // Dereferences m_location, so callers must have a location; its minimums reshape the path
        // before placement.
        m_path.MinimumDepth = m_location.MinimumDepth;
        m_path.MinimumSurfaceLength = m_location.MinimumSurfaceLength;
        m_path.Update(m_pathParameters);

        // Travel releases the site and parks the train object out of the way; any other state
        // claims the site and snaps to its pose.
        if (state == TrainState.Travel)
        {
            FreeLandingSite();
            StoreTrain();
            return;
        }

        m_location.Train = this;

        transform.SetPositionAndRotation(m_location.transform.position, m_location.transform.rotation);
    }

    void StoreTrain()
    {
        // Parks the object at y -2450 under the site, stepping down 50 units at a time until a
        // 400-unit box there touches no collider.
        var level = -2450;
        var position = m_location.transform.position;
        position.y = level;

        // Skips the move when the train is already at or below about y -2449 and within 1 unit
        // horizontally of the parking spot.
        if (transform.position.y - 1 <= position.y && (position.GetXZ() - transform.position.GetXZ()).sqrMagnitude < 1)
            return;

        while (Physics.CheckBox(position, Vector3.one * 200))
            position.y -= 50;

        transform.SetPositionAndRotation(position, m_location.transform.rotation);
    }

    bool StateDeploy()
    {
        // Holds the position at 0 every frame; the phase ends once the deploy effect has finished.
        SetPosition(0);

        return Wagons.HasEffectFinished(true);
    }

    void StateDeployFinished()
    {
        // Stays deployed, marked finished, when the target site is this site; otherwise starts
        // packing.
        if ((Target as LandingSite) == Location)
            SetState(TrainState.Deploy, true);
        else
            SetState(TrainState.Pack, false);
    }

    bool StatePack()
    {
        SetPosition(0);

        return Wagons.HasEffectFinished(false);
    }

    void StatePackFinished()
    {
        // Deploys again only for a surface target at this same site; otherwise goes underground.
        if ((Target as LandingSite) == Location && TargetSurface)
            SetState(TrainState.Deploy, false);
        else
            SetState(TrainState.Underground, false);
    }

    bool StateSurface()
    {
        var position = Position;
        // Positions outside the surface range snap to StartPosition; the warning is skipped when
        // within 0.1 of it.
        if (position > 0 || position < Path.StartPosition)
        {
            if (!MathUtil.WithinEpsilon(Path.StartPosition, position, 0.1f))
                Debug.LogWarningFormat("Unexpected train position {0} fixed, expected range: {1}, {2}", position, Path.StartPosition, 0);
            position = Path.StartPosition;
        }
        
        // A non-surface target cancels surfacing before the cancel point. SetState puts the train
        // in finished Underground at EndPosition, and returning true runs the Underground
        // transition at once, so the train moves straight to Travel.
        if (!TargetSurface && position < SurfaceCancelPosition)
        {
            SetState(TrainState.Underground, true);
            return true;
        }

        // Advances by speed times frame time, capped at 0. For example, speed 5 at 0.02 s moves
        // 0.1 per frame.
        SetPosition(Mathf.Min(position + Speed * Time.deltaTime, 0));

        return m_position >= 0;
    }

    void StateSurfaceFinished()
    {
        if ((Target as LandingSite) == Location)
            SetState(TrainState.Deploy, false);
        else
            SetState(TrainState.Underground, false);
    }

    bool StateUnderground()
    {
        // Negative leftovers from surfacing start from 0; movement is capped at the path end.
        SetPosition(Mathf.Min(Mathf.Max(Position, 0) + Speed * Time.deltaTime, Path.EndPosition));

        return m_position >= Path.EndPosition;
    }

    void StateUndergroundFinished()
    {
        SetState(TrainState.Travel, false);
    }

    bool StateTravel()
    {
        // On arrival, stores the final pose and reports the phase as done.
        if (m_travel.HasReachedTarget(m_travelTarget))
        {
            m_travelPosition = m_travel.transform.position.GetXZ();
            m_travelHeading = m_travel.transform.rotation.GetForward().GetXZ();
            SetDirtyBit(0xFFFFFFFF);
            return true;
        }

        // On the first travel frame, places the navigation component at the stored pose before
        // enabling it.
        if (!m_travel.enabled)
        {
            m_travel.transform.position = new(m_travelPosition.x, 0, m_travelPosition.y);
            m_travel.transform.rotation = Quaternion.LookRotation(new(m_travelHeading.x, 0, m_travelHeading.y), Vector3.up);
            m_travel.enabled = true;
        }

        m_travel.SetTarget(m_travelTarget);

        // Waits while a route is being computed.
        if (m_travel.PathPending)
            return false;

        // Mirrors the moving component's pose into the replicated fields each frame.
        if (m_travel.HasValidPath)
        {
            m_travelPosition = m_travel.transform.position.GetXZ();
            m_travelHeading = m_travel.transform.rotation.GetForward().GetXZ();
            SetDirtyBit(0xFFFFFFFF);
            return false;
        }

        // No route was found, so the phase ends and the transition decides what to do.
        return true;
    }

    void StateTravelFinished()
    {
        // On arrival the target is notified; a landing site becomes the new location and the train
        // starts surfacing, while other targets leave it in finished Travel.
        if (m_travel.HasReachedTarget(m_travelTarget))
        {
            if (m_target != null)
            {
                m_target.HandleTargetReached(this);
                if (m_target.TryCast<ITrainTarget, LandingSite>(out var site))
                {
                    m_location = site;
                    SetState(TrainState.Surface, false);
                }
                else
                    SetState(TrainState.Travel, true);
            }
            else
            {
                //don't know where to go
                SetState(TrainState.Travel, true);
            }
        }
        else
        {
            // Without arrival, an active travel becomes finished; a finished one, advanced through
            // Go, restarts travel unfinished to try again.
            if (m_state == TrainState.Travel && !m_hasFinished)
                SetState(TrainState.Travel, true);
            else
                SetState(TrainState.Travel, false);
        }
    }

    void ValidateState()
    {
        FreeLandingSite();

        // Falls back to the nearest tracked site, or a full scene search, but only accepts a site
        // in this train's own scene.
        if (m_location == null) //Place train on closest landing site
        {
            if (TrackingBehaviour<LandingSite>.Instances.Count > 0)
                m_location = TrackingBehaviour<LandingSite>.Instances.ClosestTo(transform.position);
            else
                m_location = FindObjectsByType<LandingSite>(FindObjectsSortMode.None). ClosestTo(transform.position);

            if (m_location != null && m_location.gameObject.scene != gameObject.scene) //LandingSite is not on same scene. Set it to null
                m_location = null;
        }

        // An unknown state or a site held by another train forces a finished Travel at the path
        // end.
        if (!m_stateMachine.ContainsKey(m_state))
        {
            m_state = TrainState.Travel;
            m_hasFinished = true;
            m_position = Path.EndPosition;
        }

        if (m_state != TrainState.Travel && !IsLandingSiteAvailable(m_location))
        {
            m_state = TrainState.Travel;
            m_hasFinished = true;
            m_position = Path.EndPosition;
        }

        if (m_location != null)
            SetTrainTransform(m_state, m_hasFinished);

        ValidatePosition();

        // In play mode the server sends the corrected state so clients match.
        if (Application.isPlaying && isServer)
            m_rpcWriteState.CallRpc(this, m_location != null ? m_location.SceneId : GUID.Empty, m_state, m_hasFinished, m_position);
    }

    void ValidatePosition()
    {
        var range = GetPositionRange(m_state);

        // Finished states sit at the end of their range; unfinished ones are clamped into it.
        m_position = m_hasFinished ? range.y : Mathf.Clamp(m_position, range.x, range.y);

        m_stateChanged.Invoke();
        m_positionChanged.Invoke();
    }

    /// <summary>
    /// Elapsed effect seconds. For example, pack progress 0.5 with PackDuration 4 gives 2; all
    /// other states give 0.
    /// </summary>
    float GetEffectTime()
    {
        if (State == TrainState.Pack)
            return Wagons.GetEffectProgress(false) * Wagons.PackDuration;
        if (State == TrainState.Deploy && !m_hasFinished)
            return Wagons.GetEffectProgress(true) * Wagons.DeployDuration;
        return 0;
    }

    void SetEffectTime(float time)
    {
        if (State == TrainState.Deploy && !HasFinished)
        {
            Wagons.SetEffectTime(true, time);
            return;
        }
        if (State == TrainState.Pack && !HasFinished)
        {
            Wagons.SetEffectTime(false, time);
            return;
        }
        Wagons.SetEffectTime(State == TrainState.Deploy, float.MaxValue);
    }

    /// <summary>
    /// The train is placed only when the site resolves; the state and position are applied either
    /// way.
    /// </summary>
    void OnRpcWriteStateAndPosition(GUID site, TrainState state, bool finished, float pathPosition)
    {
        m_location = SceneObjectRuntimeIds.Get(site).TryGetComponentSafe<LandingSite>();
        if (m_location != null)
            SetTrainTransform(state, finished);
        WriteStateAndPosition(state, finished, pathPosition);
    }

    void OnRpcLandingSiteOccupied()
    {
        m_landingSiteBlocked.Invoke();
    }

    #region NetworkBehaviour

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Corrects the state and placement before clients receive the initial snapshot.
        ValidateState();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        // Places the train only when a site was received and the object is active, then clamps the
        // position for the received state.
        if (m_location != null && isActiveAndEnabled)
            SetTrainTransform(m_state, m_hasFinished);

        ValidatePosition();
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // The field order here must match OnDeserialize exactly. The initial snapshot also carries
        // the effect time so deploy and pack animations resume midway.
        if (initialState)
        {
            writer.WriteByte((byte)m_state);
            writer.WriteBool(m_hasFinished);
            writer.WriteGuid(m_location != null ? m_location.SceneId : GUID.Empty);
            writer.WriteVector2(m_travelPosition);
            writer.WriteVector2(m_travelHeading);
            writer.WriteInt32(m_travelLevel);
            writer.WriteGuid(m_target != null ? m_target.SceneId : GUID.Empty);
            writer.WriteVector2(m_travelTarget);
            writer.WriteFloat(m_position);
            writer.WriteFloat(GetEffectTime());
        }
        else
        {
            // Delta updates send only the travel level, position and heading; the level is written
            // as a single byte, so only 0 to 255 arrive unchanged.
            writer.WriteByte((byte)m_travelLevel);
            writer.WriteVector2(m_travelPosition);
            writer.WriteVector2(m_travelHeading);
        }

        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            // Releases any site this train holds before the received location replaces it.
            FreeLandingSite();

            m_state = (TrainState)reader.ReadByte();
            m_hasFinished = reader.ReadBool();
            m_location = SceneObjectRuntimeIds.Get(reader.ReadGuid()).TryGetComponentSafe<LandingSite>();
            m_travelPosition = reader.ReadVector2();
            m_travelHeading = reader.ReadVector2();
            m_travelLevel = reader.ReadInt32();
            m_target = SceneObjectRuntimeIds.Get(reader.ReadGuid())?.GetComponent<ITrainTarget>();
            m_travelTarget = reader.ReadVector2();
            m_position = reader.ReadSingle();
            // Applied after the state fields because SetEffectTime branches on State and
            // HasFinished.
            SetEffectTime(reader.ReadSingle());
        }
        else
        {
            m_travelLevel = reader.ReadByte();
            m_travelPosition = reader.ReadVector2();
            m_travelHeading = reader.ReadVector2();
        }
    }

    #endregion

    #region Persistent

    void IPersistentBehaviourLateLoad<DataTrain>.LateLoad(DataTrain data)
    {
        // Releases the current site before loading a new location.
        FreeLandingSite();
        m_state = data.TrainState;
        m_hasFinished = data.HasFinished;
        m_location = data.Location.LoadReference<LandingSite>();
        m_travelPosition = data.TravelPosition;
        m_travelHeading = data.TravelHeading;
        m_travelLevel = data.TravelLevel;
        m_target = data.TargetLocation.LoadReference()?.GetComponent<ITrainTarget>();
        m_travelTarget = data.TargetPosition;
        m_position = data.PathPosition;

        // The saved pose is applied before ValidateState so a missing location is replaced with
        // the site closest to the saved position.
        transform.SetPositionAndRotation(data.Position, data.Rotation);

        // When both travel vectors are zero, they are derived from the saved transform instead.
        if (m_travelPosition == Vector2.zero && m_travelHeading == Vector2.zero)
        {
            m_travelPosition = data.Position.GetXZ();
            m_travelHeading = data.Rotation.GetForward().GetXZ();
        }

        ValidateState();
        
        SetEffectTime(data.StateTime);

        // Reapplied because ValidateState can move the transform onto the site or into parking.
        transform.SetPositionAndRotation(data.Position, data.Rotation);
    }

    void IPersistentBehaviourBase<DataTrain>.Save(DataTrain data)
    {
        data.TrainState = m_state;
        data.HasFinished = m_hasFinished;
        data.Location = m_location.SaveReference();
        data.TravelPosition = m_travelPosition;
        data.TravelHeading = m_travelHeading;
        data.TravelLevel = m_travelLevel;
        // A target is saved through its Owner; a null target saves a null reference.
        data.TargetLocation = (m_target != null ? m_target.Owner : null).SaveReference();
        data.TargetPosition = m_travelTarget;
        data.Position = gameObject.transform.position;
        data.Rotation = gameObject.transform.rotation;
        data.PathPosition = Position;
        data.StateTime = GetEffectTime();
    }

    void IPersistentBehaviourPostLoad.PostLoad()
    {
        // An underground train whose travel area mask shares no bits with the passable areas is
        // moved to a landing site within 500 on its level, if one exists.
        var mask = m_upgrades.PassableMaterialAreaMask | m_travel.AlwaysPassableAreaMask;
        if (!IsOnSurface && (m_travel.AreaMask & mask) == 0)
        {
            var site = LandingSite.Find(m_travelPosition, m_travelLevel, 500);
            if (site != null)
            {
                m_travelPosition = site.TravelPosition;
                SetDirtyBit(0xFFFFFFFF);
            }
        }

        m_travel.PostLoad();
    }

    #endregion
}
