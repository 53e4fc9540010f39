/*
 * Gates the player actions that move the drillship train: surfacing, going underground, toggling
 * between the two, and travelling to an underground position or to a target. A static constructor
 * builds shared condition lists, one set of base checks extended per action, and binds each action
 * name to its handler; Actions binds that list to this instance. GoTo validates directly on the
 * server. On a client it checks the conditions it can, then sends a command that the server
 * validates again with all modes. Handlers post a system chat message about the trip, and a failed
 * condition plays an error sound with a HUD notification.
 */
using UnityEngine;
using UnityEngine.Networking;

public class TrainController : NetworkActionBehaviour
{
    public const string ToggleActionName = "Toggle";
    public const string GoSurfaceActionName = "GoSurface";
    public const string GoUndergroundActionName = "GoUnderground";

    /// <summary>
    /// Static and shared by every controller; each condition receives the controller instance, so
    /// per-instance state is read at call time.
    /// </summary>
    static UseConditionList<TrainController> m_baseConditions;
    static UseConditionList<TrainController> m_toggleConditions;
    static UseConditionList<TrainController> m_surfaceConditions;
    static UseConditionList<TrainController> m_undergroundConditions;
    static UseActionList<TrainController> m_actions;

    [SerializeField] AudioSource m_errorSound;
    [SerializeField] Transform m_distanceFrom;
    [NotNull, SerializeField, Tooltip("Device controlling the drillship (e.g. Boiler, HandComputer")]
    ItemDefinition m_device;

    public Transform DistanceFrom => m_distanceFrom != null ? m_distanceFrom : transform;

    Train m_train;
    TrainCrew m_crew;

    public Train Train => m_train;
    /// <summary>
    /// A broken train still counts as functional unless its state has the Deploy or Surface flag
    /// set.
    /// </summary>
    public bool IsFunctional => m_train.IsFunctional || (m_train.State & (TrainState.Deploy | TrainState.Surface)) == 0;

    public UseConditionList<TrainController> BaseConditions => m_baseConditions;

    public override UseActionList Actions => m_actions.With(this);

    static TrainController()
    {
        var baseConditions = new UseConditionList<TrainController>();
        baseConditions.Add(UseConditions.IsComponentActive);
        // The player must be within 6 units of DistanceFrom; the null failure callback means
        // nothing is played when they are too far.
        baseConditions.Add(UseConditions.IsNear<TrainController>(6f, x => x.DistanceFrom, null));
        baseConditions.Add(
            "IsTrain",
            UseConditionMode.Enable,
            x => x.m_train != null,
            null);
        baseConditions.Add(
            "IsFunctional",
            UseConditionMode.Access,
            x => x.IsFunctional,
            x => x.PlayError("DrillBroken"));
        // When no TrainCrew was found on the train, every user passes this check.
        baseConditions.Add(
            "HasAccess",
            UseConditionMode.Access,
            x => x.m_crew == null || x.m_crew.CanUse(CurrentUserContext.Current),
            x => x.PlayError("NoDrillshipAccess"));
        m_baseConditions = baseConditions;

        var toggleConditions = new UseConditionList<TrainController>();
        // Each action list is the base list plus one action-specific check; all three action
        // checks report the same DrillshipNotReady error.
        toggleConditions.Add(m_baseConditions);
        toggleConditions.Add(
            "IsReady",
            UseConditionMode.Access,
            x => x.IsReady(),
            x => x.PlayError("DrillshipNotReady"));
        m_toggleConditions = toggleConditions;

        var surfaceConditions = new UseConditionList<TrainController>();
        surfaceConditions.Add(m_baseConditions);
        surfaceConditions.Add(
            "CanSurface",
            UseConditionMode.Access,
            x => x.m_train.CanSurface,
            x => x.PlayError("DrillshipNotReady"));
        m_surfaceConditions = surfaceConditions;

        var undergroundConditions = new UseConditionList<TrainController>();
        undergroundConditions.Add(m_baseConditions);
        undergroundConditions.Add(
            "CanGoUnder",
            UseConditionMode.Access,
            x => x.m_train.IsOnSurface,
            x => x.PlayError("DrillshipNotReady"));
        m_undergroundConditions = undergroundConditions;

        // Maps each action name to its conditions and its parameterless handler; the public
        // overloads reach these handlers only through Actions.Use.
        m_actions = new UseActionList<TrainController>
            {
                { ToggleActionName, m_toggleConditions, s => s.ToggleSurfaceState() },
                { GoSurfaceActionName, m_surfaceConditions, s => s.GoSurface() },
                { GoUndergroundActionName, m_undergroundConditions, s => s.GoUnderground() }
            };
    }

    void Awake()
    {
        m_train = GetComponentInParent<Train>();
        // Expects a Train among the parents; m_crew may be left empty, which HasAccess treats as
        // open access.
        m_crew = m_train.TryGetComponentSafe<TrainCrew>();
    }

    /// <summary>
    /// Goes through Actions.Use, so GoSurfaceActionName's conditions run before the private
    /// GoSurface handler.
    /// </summary>
    public bool GoSurface(GameObject user) => Actions.Use(GoSurfaceActionName, user);

    public bool GoUnderground(GameObject user) => Actions.Use(GoUndergroundActionName, user);

    public bool ToggleSurfaceState(GameObject user) => Actions.Use(ToggleActionName, user);

    public void GoTo(GameObject user, UnityEngine.Vector2 undergroundPosition)
    {
        if (isServer)
        {
            // The server checks every condition mode and uses Access and Server as the failure
            // modes, so it can act directly.
            if (BaseConditions.Validate(this, user, UseConditionMode.All, UseConditionMode.Access | UseConditionMode.Server))
            {
                SetTarget(undergroundPosition);
            }
        }
        else
        {
            // A client checks only Enable and Access conditions, then forwards the request;
            // OnCmdGoToLocation repeats the full check on the server.
            if (BaseConditions.Validate(this, user, UseConditionMode.Enable | UseConditionMode.Access, UseConditionMode.Access))
            {
                m_cmdGoToLocation.CallCommand(this, undergroundPosition);
            }
        }
    }

    public void GoTo(GameObject user, ITrainTarget target)
    {
        if (isServer)
        {
            if (BaseConditions.Validate(this, user, UseConditionMode.All, UseConditionMode.Access | UseConditionMode.Server))
            {
                SetTarget(target);
            }
        }
        else
        {
            if (BaseConditions.Validate(this, user, UseConditionMode.Enable | UseConditionMode.Access, UseConditionMode.Access))
            {
                // Only the target's SceneId crosses the network; OnCmdGoToTarget resolves it back
                // to an object.
                m_cmdGoToTarget.CallCommand(this, target.SceneId);
            }
        }
    }

    static readonly CommandCall<TrainController, Vector2> m_cmdGoToLocation =
        new CommandCall<TrainController, Vector2>((comp, data) => comp.OnCmdGoToLocation(data));
    void OnCmdGoToLocation(Vector2 undergroundPosition)
    {
        var connection = CommandContext.Sender;

        // A command whose connection has no player is dropped with a warning.
        if (!connection.TryGetPlayer(out var user))
        {
            Debug.LogWarning($"Remote action, user for connection {connection} not found", gameObject);
            return;
        }

        // On failure, info names the failing condition for the log.
        if (BaseConditions.Validate(this, user, UseConditionMode.All, out var info))
        {
            SetTarget(undergroundPosition);
        }
        else
        {
            Debug.LogWarning($"Server validation failed for user {user}, condition {info.DebugName}", gameObject);
        }
    }

    static readonly CommandCall<TrainController, GUID> m_cmdGoToTarget =
        new CommandCall<TrainController, GUID>((comp, data) => comp.OnCmdGoToTarget(data));
    void OnCmdGoToTarget(GUID sceneId)
    {
        var connection = CommandContext.Sender;

        if (!connection.TryGetPlayer(out var user))
        {
            Debug.LogWarning($"Remote action, user for connection {connection} not found", gameObject);
            return;
        }

        if (BaseConditions.Validate(this, user, UseConditionMode.All, out var info))
        {
            // Rejects an invalid id, or an object without an ITrainTarget, and only logs it.
            if (sceneId.IsValid && SceneObjectRuntimeIds.Get(sceneId).TryGetComponent<ITrainTarget>(out var target))
            {
                SetTarget(target);
            }
            else
            {
                Debug.LogWarning($"Server received invalid target in command {nameof(OnCmdGoToTarget)}");
            }
        }
        else
        {
            Debug.LogWarning($"Server validation failed for user {user}, condition {info.DebugName}", gameObject);
        }
    }

    /// <summary>
    /// Accepts every command hash; the validation happens inside the OnCmdGoTo handlers.
    /// </summary>
    public override bool ValidateCommand(NetworkConnection sender, int cmdHash)
    {
        return true;
    }

    void SetTarget(Vector2 undergroundPosition)
    {
        // ReportTransition reads the train's TargetSurface and Location, so it runs before the
        // train is given the new target.
        ReportTransition(null, CommandContext.Player);
        m_train.SetTarget(undergroundPosition);
        m_train.Go();
    }

    void SetTarget(ITrainTarget target)
    {
        ReportTransition(target, CommandContext.Player);
        m_train.SetTarget(target);
        m_train.Go();
    }

    void ToggleSurfaceState()
    {
        // Uses the current state when the trip is finished; otherwise it projects one, Deploy when
        // heading to the surface and MoveToUnderground when not. For example, an unfinished trip
        // toward the surface counts as Deploy, so toggling sends it underground. Every non-Deploy
        // state sends it up.
        var state = m_train.HasFinished ? m_train.State : (m_train.TargetSurface ? TrainState.Deploy : TrainState.MoveToUnderground);
        if (state == TrainState.Deploy)
        {
            GoUnderground();
        }
        else
        {
            GoSurface();
        }
    }

    [UsedImplicitly, Button]
    void GoSurface()
    {
        m_train.GoToSurface();
        // Announces the closest landing site as the surfacing destination.
        ReportSender(surface: true, m_train.ClosestLandingSite, CurrentUserContext.Current);
    }

    [UsedImplicitly, Button]
    void GoUnderground()
    {
        // Going underground uses EmergencyExit, and the report names the current Location as the
        // site being left.
        m_train.EmergencyExit();
        ReportSender(surface: false, m_train.Location, CurrentUserContext.Current);
    }

    void ReportTransition(ITrainTarget target, GameObject player)
    {
        // A LandingSite target is announced as a surfacing unless the train is already surfacing
        // there. Otherwise, if the train was heading to the surface and the new target is not a
        // landing site, it announces leaving the closest site. For example, a trip from one
        // underground point to another announces nothing.
        if (target is LandingSite targetSite && (!m_train.TargetSurface || m_train.Location != targetSite))
        {
            ReportSender(surface: true, targetSite, player); // target sending surface
        }
        else if (m_train.TargetSurface && !(target is LandingSite))
        {
            ReportSender(surface: false, m_train.ClosestLandingSite, player); // current sending surface
        }
    }

    void ReportSender(bool surface, LandingSite site, GameObject player)
    {
        if (player != null)
        {
            // Nothing is posted without a player; a null site is sent as an empty name.
            TrainNotificationHelper.AddSystemChatMessage(surface, site != null ? site.Name : string.Empty, player, m_device.Name);
        }
    }

    bool IsReady()
    {
        // Projects the state as ToggleSurfaceState does; only Deploy matters here. Going under
        // needs IsOnSurface, and any other state needs CanSurface.
        var state = m_train.HasFinished ? m_train.State : (m_train.TargetSurface ? TrainState.Deploy : TrainState.MoveToSurface);
        if (state == TrainState.Deploy)
        {
            return m_train.IsOnSurface;
        }
        else
        {
            return m_train.CanSurface;
        }
    }

    void PlayError(string hudNotificationId)
    {
        // The error sound is optional; the HUD notification is always added.
        if (m_errorSound != null)
        {
            m_errorSound.Play();
        }

        HudNotifications.Add(hudNotificationId);
    }
}
