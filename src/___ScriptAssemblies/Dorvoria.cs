/// <summary>
/// Defines several Unity components for a player using world objects, sleeping in beds, calling a
/// drillship and running a camera app on the hand computer. ActiveUserSlots only holds inspector
/// data describing how a user is posed and animated at a used object. ActiveUserWindowActivation
/// and BedSleeper both listen to a User's UseObjectChanged event: the first opens and closes game
/// windows tied to the used object, the second toggles objects and a local sleep window while the
/// used object carries a Bed. CallDrillshipBehaviour fills a timed progress window on the local
/// client, then sends a command that the server checks before replying through RPCs.
/// AliveActivation and CameraApp drive activation state and details UI from health events and
/// camera raycasts.
/// </summary>
public class ActiveUserSlots : UnityEngine.MonoBehaviour
{
        private void Start() { }
        public System.Collections.Generic.ArrayReader<ActiveUserSlots.UserSlot> Slots
        {
                get { return (System.Collections.Generic.ArrayReader<ActiveUserSlots.UserSlot>)m_userSlots; }
        }
        /// <summary>
        /// Starts as the shared empty array, so Slots has an array to wrap even before the
        /// inspector assigns any slots.
        /// </summary>
        [UnityEngine.SerializeField] private ActiveUserSlots.UserSlot[]             m_userSlots = EmptyArray<ActiveUserSlots.UserSlot>.Value;

        [System.Serializable]
        public struct Override
        {
                [NotNull]
                public UnityEngine.AnimationClip OriginalClip;
                [NotNull]
                public UnityEngine.AnimationClip OverrideClip;
        }

        [System.Serializable]
        public struct Parameter
        {
                public string                          Name;
                public UnityEngine.AnimatorControllerParameterType Type;
                public float                           Value;
        }

        [System.Serializable]
        public struct UserSlot
        {
                [NotNull]
                [UnityEngine.NonReorderable]
                [UnityEngine.Tooltip("Animation layers when using the object")]
                public string                    [] AnimationLayers;
                [UnityEngine.NonReorderable]
                [UnityEngine.Tooltip("Parameters for animator")]
                public ActiveUserSlots.Parameter   [] AnimationParameters;
                [UnityEngine.Tooltip("Animation clip overrides")]
                public ActiveUserSlots.Override    [] AnimationOverrides;
                [NotNull]
                [UnityEngine.Tooltip("User transform when using the object")]
                public UnityEngine.Transform        Transform;
                [UnityEngine.Tooltip("User transform when stopped using the object")]
                public UnityEngine.Transform        ExitTransform;
                public UnityEngine.Transform        Camera;
                public UnityEngine.Transform        LookAt;
                public UnityEngine.Vector4          LookAtWeights;
                public UnityEngine.Transform        LeftHandTarget;
                public UnityEngine.Transform        LeftHandHint;
                public UnityEngine.Transform        RightHandTarget;
                public UnityEngine.Transform        RightHandHint;
                public UnityEngine.Transform        LeftLegTarget;
                public UnityEngine.Transform        LeftLegHint;
                public UnityEngine.Transform        RightLegTarget;
                public UnityEngine.Transform        RightLegHint;
                public UnityEngine.Transform        Backpack;
        }
}

public class ActiveUserWindowActivation : UnityEngine.MonoBehaviour
{
        /// <summary>
        /// Caching the delegate once lets OnEnable and OnDisable add and remove the same instance
        /// without building a new delegate on every enable.
        /// </summary>
        private void Awake()
        {
                m_useObjectChangedHandler = OnUseObjectChanged;
        }

        private void OnEnable()
        {
                m_user.UseObjectChanged += m_useObjectChangedHandler;
                // When the user is already using an object at enable time, the change is replayed
                // as if coming from nothing, so that object's window opens right away.
                if (m_user.UseObject.TryGetValue(out ActiveUsers useObject) && useObject != null)
                {
                        OnUseObjectChanged(null, useObject);
                }
        }

        private void OnDisable()
        {
                m_user.UseObjectChanged -= m_useObjectChangedHandler;
        }

        private void Update()
        {
                // Once the tracked window is no longer the top screen, the new top screen is
                // adopted if it belongs to this user and use object. Otherwise the user stops
                // using the object and the window is forgotten. For example, a dialog pushed over
                // the window makes TrySwitchWindow fail, which ends the use.
                if (m_currentWindow != null && m_currentWindow != UiScreenManager<GameWindowManager>.Instance.TopScreen && !TrySwitchWindow(m_user, ref m_currentWindow))
                {
                        m_user.Use(null);
                        m_currentWindow = null;
                        m_keepOpen = false;
                }
        }

        /// <summary>
        /// Matches only when the top screen is a GameWindow with a UiContext whose User is this
        /// user's GameObject and whose UseContext equals the user's current use object. On a match
        /// the caller's field is replaced through the ref parameter.
        /// </summary>
        private static bool TrySwitchWindow(User m_user, ref GameWindow m_currentWindow)
        {
                if (UiScreenManager<GameWindowManager>.Instance.TopScreen is GameWindow window
                        && UnityEngine.UnityObjectExtensions.TryGetComponentSafe<UiContext>(window, out UiContext context)
                        && context.User == m_user.gameObject
                        && context.UseContext == (ActiveUsers)m_user.UseObject)
                {
                        m_currentWindow = window;
                        return true;
                }
                return false;
        }

        private void OnUseObjectChanged(ActiveUsers previous, ActiveUsers current)
        {
                // The window comes from an ActiveUserGameWindow on the newly used object. It is
                // null when there is no object, no such component or no prefab, and it is
                // otherwise resolved through the screen manager from the prefab.
                GameWindow window = UnityEngine.UnityObjectExtensions.TryGetComponentSafe<ActiveUserGameWindow>(current, out ActiveUserGameWindow windowSource) && windowSource != null && windowSource.WindowPrefab != null
                        ? (GameWindow)UiScreenManager<GameWindowManager>.Instance.GetScreen(windowSource.WindowPrefab)
                        : null;

                // The same window, including null on both sides, is not reopened. Only its context
                // is pointed at the new object, so switching between two objects that share a
                // window prefab keeps that window open.
                if (m_currentWindow == window)
                {
                        if (m_currentWindow != null)
                        {
                                UnityEngine.UnityObjectExtensions.GetOrAddComponent<UiContext>(m_currentWindow.gameObject).SetContext(current);
                        }
                        return;
                }

                // A different window replaces the old one: the old one is closed first, KeepOpen
                // is copied from the new source, and the new one opens with the used object as
                // context.
                if (window != null)
                {
                        if (m_currentWindow != null)
                        {
                                UiScreenManager<GameWindowManager>.Instance.Close(m_currentWindow);
                        }
                        m_currentWindow = window;
                        m_keepOpen = windowSource.KeepOpen;
                        UiScreenManager<GameWindowManager>.Instance.Open(window, current);
                        return;
                }

                // No window for the new object, but the previous one asked to stay open: it stays
                // on screen and its context is cleared instead of closing it.
                if (m_keepOpen)
                {
                        UnityEngine.UnityObjectExtensions.GetOrAddComponent<UiContext>(m_currentWindow.gameObject).SetContext(null);
                        return;
                }

                if (m_currentWindow != null)
                {
                        UiScreenManager<GameWindowManager>.Instance.Close(m_currentWindow);
                        m_currentWindow = null;
                        m_keepOpen = false;
                }
        }

        [NotNull]
        [UnityEngine.SerializeField] private User              m_user;
        private User.ChangedDelegate     m_useObjectChangedHandler;
        private GameWindow               m_currentWindow;
        /// <summary>
        /// Copied from the window source's KeepOpen when a window opens, and cleared whenever the
        /// tracked window is dropped.
        /// </summary>
        private bool                     m_keepOpen;
}

public class AliveActivation : ActivationBehaviour
{
        /// <summary>
        /// Unity calls Reset in the editor, which fills both references from components on the same
        /// GameObject.
        /// </summary>
        private void Reset()
        {
                TryGetComponent(out m_health);
                TryGetComponent(out m_events);
        }

        private void Awake()
        {
                // Death and respawn both just re-evaluate the state. Init only stores the event
                // source and callback; subscription happens in OnEnable.
                m_death.Init(m_events, args => UpdateState());
                m_respawn.Init(m_events, args => UpdateState());
                UpdateState();
        }

        private void OnEnable()
        {
                m_respawn.Subscribe();
                m_death.Subscribe();
                UpdateState();
        }

        private void OnDisable()
        {
                m_death.Unsubscribe();
                m_respawn.Unsubscribe();
                // Re-evaluating after unsubscribing lets the state follow the component as it
                // stops running, because UpdateState reads isActiveAndEnabled.
                UpdateState();
        }

        private void UpdateState()
        {
                // Active only while the component runs and the health is not dead. For example, an
                // enabled component gives false after a death event and true again after a respawn
                // event.
                UpdateState(isActiveAndEnabled && !m_health.IsDead);
        }

        [NotNull]
        [UnityEngine.SerializeField] private Health            m_health;
        [NotNull]
        [UnityEngine.SerializeField] private GameObjectEvents  m_events;
        private EventSubscriber<DeathEvent>   m_death;
        private EventSubscriber<RespawnEvent> m_respawn;
}

/// <summary>
/// Carries no code of its own. BedSleeper treats a used object as a bed only when this component is
/// present on it.
/// </summary>
public class Bed : UnityEngine.MonoBehaviour
{
}

public class BedSleeper : UnityEngine.MonoBehaviour
{
        private void Awake()
        {
                // Subscribing in Awake and unsubscribing in OnDestroy keeps bed tracking running
                // even while this component is disabled.
                m_user.UseObjectChanged += OnUseObjectChanged;
        }

        private void OnDestroy()
        {
                m_user.UseObjectChanged -= OnUseObjectChanged;
        }

        public void EnterBed(ActiveUsers bed)
        {
                m_user.Use(bed);
        }

        /// <summary>
        /// Acts only while a bed is the used object, so calling it never ends the use of some other
        /// object.
        /// </summary>
        public void LeaveBed()
        {
                if (m_bed != null)
                {
                        m_user.Use(null);
                }
        }

        /// <summary>
        /// Any bed that was in use is left first, then the new object is entered if it has a Bed.
        /// Moving from one bed to another therefore runs OnBedLeft followed by OnBedEnter.
        /// </summary>
        private void OnUseObjectChanged(ActiveUsers previous, ActiveUsers current)
        {
                if (m_bed != null)
                {
                        OnBedLeft();
                        m_bed = null;
                }
                if (current != null && current.TryGetComponent<Bed>(out _))
                {
                        m_bed = current;
                        OnBedEnter();
                }
        }

        private void OnBedEnter()
        {
                ActivateObjects(true);
                // Only the local player's sleeper opens the bed window and starts the watcher
                // coroutine. Other players' sleepers just toggle their objects.
                if (Player.Local == gameObject)
                {
                        m_localWindow = UiScreenManager<GameWindowManager>.Instance.Open(GameWindows.Bed, (UseContext)null);
                        StartCoroutine(SleepingInBed());
                }
        }

        private void OnBedLeft()
        {
                ActivateObjects(false);
                if (Player.Local == gameObject && m_localWindow != null)
                {
                        // Stopping coroutines first keeps SleepingInBed from closing the window
                        // again or ending the use after the bed has already been left.
                        StopAllCoroutines();
                        m_localWindow.CloseScreen();
                        m_localWindow = null;
                }
        }

        private void ActivateObjects(bool isSleeping)
        {
                // Objects in m_disabled are switched off while sleeping and back on afterwards.
                UnityEngine.Extensions.SetActive(m_disabled, !isSleeping);
        }

        /// <summary>
        /// Waits each frame until the bed window is gone or inactive, for example when the player
        /// closes it. It then closes the window if still held and ends use of the bed.
        /// </summary>
        private System.Collections.IEnumerator SleepingInBed()
        {
                while (m_localWindow != null && m_localWindow.isActiveAndEnabled)
                {
                        yield return null;
                }
                if (m_localWindow != null)
                {
                        m_localWindow.CloseScreen();
                        m_localWindow = null;
                }
                if (m_bed != null)
                {
                        m_user.Use(null);
                }
        }

        public UnityEngine.Animator Animator { get { return m_animator; } }
        public ActiveUsers Bed { get { return m_bed; } }
        [NotNull]
        [UnityEngine.SerializeField] private User                   m_user;
        [NotNull]
        [UnityEngine.SerializeField] private UnityEngine.Animator   m_animator;
        [NotNull]
        [UnityEngine.Tooltip("GameObject and components disabled when sleeping")]
        [UnityEngine.SerializeField] private UnityEngine.Object     [] m_disabled = EmptyArray<UnityEngine.Object>.Value;
        private ActiveUsers              m_bed;
        private GameWindow               m_localWindow;
}

public class CallDrillshipBehaviour : UnityEngine.Networking.NetworkBehaviour
{
        private void OnDestroy()
        {
                // The helpers are destroyed with this component.
                foreach (ProgressWindowHelper helper in m_progress)
                {
                        helper.Destroy();
                }
        }

        private void OnDisable()
        {
                HideAll();
        }

        private void Update()
        {
                // Command values double as indices into m_progress. Invalid is 255, which is not
                // below the length of 3, so no progress advances while no command is held.
                if ((byte)m_currentCommand < m_progress.Length)
                {
                        ContinueProgress(m_progress[(int)m_currentCommand].Instance, m_currentCommand);
                }
        }

        public bool TryGetDrillship(out TrainWagons train)
        {
                // Looks up the local player's TrainCrewMember and its PrimaryDrillship's
                // TrainWagons. The m_crewMember and m_train fields hold those lookups between
                // calls.
                if (UnityEngine.UnityObjectExtensions.TryCacheComponentSafe<TrainCrewMember>(Player.Local, ref m_crewMember)
                        && UnityEngine.UnityObjectExtensions.TryCacheComponentSafe<TrainWagons>(m_crewMember.PrimaryDrillship, ref m_train))
                {
                        train = m_train;
                        return true;
                }
                train = null;
                return false;
        }

        private void HideAll()
        {
                foreach (ProgressWindowHelper helper in m_progress)
                {
                        helper.Hide(0f);
                }
        }

        /// <summary>
        /// Values outside 0 to 2, such as Invalid, are ignored. Otherwise the command becomes
        /// current and its progress window is shown from the template with the same index.
        /// </summary>
        public void SetCommand(CallDrillshipBehaviour.Command command)
        {
                if ((byte)command < m_progress.Length)
                {
                        m_currentCommand = command;
                        m_progress[(int)command].Show(m_progressTemplates[(int)command], 0.001f);
                }
        }

        /// <summary>
        /// Resetting to Invalid stops Update from advancing progress, and every progress window is
        /// hidden.
        /// </summary>
        public void CancelCommand()
        {
                m_currentCommand = CallDrillshipBehaviour.Command.Invalid;
                HideAll();
        }

        private void ContinueProgress(ProgressWindowUi progress, CallDrillshipBehaviour.Command command)
        {
                // Progress grows by frame time over m_duration. With the default of 5 seconds at
                // 60 frames per second, each frame adds about 0.0033, so 1 is reached after about
                // 300 frames.
                progress.Progress += UnityEngine.Time.deltaTime / m_duration;
                if (progress.Progress >= 1f)
                {
                        // The command is cleared before sending, so Update stops advancing.
                        // Progress is reset to 0 for the next use, and the command goes to the
                        // server only if a drillship is found.
                        m_currentCommand = CallDrillshipBehaviour.Command.Invalid;
                        progress.Hide();
                        progress.Progress = 0f;
                        if (TryGetDrillship(out _))
                        {
                                m_cmdCallDrillship.CallCommand(this, command);
                        }
                }
        }

        /// <summary>
        /// Runs through m_cmdCallDrillship. Each branch answers the sender or the whole crew
        /// through m_rpcResponse. ToPlayer checks in order: drill damaged, no site within 1000
        /// units, already deployed at the site, then whether the site is free or held by these
        /// wagons.
        /// </summary>
        private void OnCmdCallDrillship(CallDrillshipBehaviour.Command command)
        {
                if (!TryGetDrillship(out TrainWagons wagons))
                        return;

                if (command == CallDrillshipBehaviour.Command.ToPlayer)
                {
                        if (DrillshipExtensions.TryGetDrill(wagons.Train, out DrillHealth drill) && !drill.IsFunctional)
                        {
                                m_rpcResponse.CallRpc(this, UnityEngine.Networking.CommandContext.Sender, default(GUID), TrainNotificationHelper.Response.DrillDamaged);
                                return;
                        }
                        // The search also fails when the player's level differs from the train's
                        // travel level, even if a site was found. In that case the found site's id
                        // still goes into the reply.
                        if (!TryGetGetClosestSiteToPlayer(wagons.Train, 1000f, out LandingSite site) || site == null)
                        {
                                GUID siteId = site != null ? site.SceneId : default(GUID);
                                m_rpcResponse.CallRpc(this, UnityEngine.Networking.CommandContext.Sender, siteId, TrainNotificationHelper.Response.NoSiteNearPlayer);
                                return;
                        }
                        if (wagons.Train.Location == site && wagons.Train.State == TrainState.Deploy)
                        {
                                m_rpcResponse.CallRpc(this, UnityEngine.Networking.CommandContext.Sender, site.SceneId, TrainNotificationHelper.Response.AlreadyAtPlayer);
                                return;
                        }
                        // A free site, or one already holding these wagons, sends the train there
                        // and notifies the whole crew rather than only the sender.
                        if (site.Train == null || site.Train.Wagons == wagons)
                        {
                                wagons.Train.SetTarget(site, true);
                                wagons.Train.Go();
                                SendResponseToCrew(wagons.Crew, site.SceneId, TrainNotificationHelper.Response.CommingToPlayer, UnityEngine.Networking.CommandContext.Player);
                                return;
                        }
                        m_rpcResponse.CallRpc(this, UnityEngine.Networking.CommandContext.Sender, site.SceneId, TrainNotificationHelper.Response.SiteOccupied);
                        return;
                }

                if (command == CallDrillshipBehaviour.Command.Surface)
                {
                        // GoToSurface is attempted before the closest site is checked. A false
                        // result or a missing site answers CannotSurface with no site id.
                        bool isSurfacing = wagons.Train.GoToSurface();
                        LandingSite closestSite = wagons.Train.ClosestLandingSite;
                        if (closestSite == null || !isSurfacing)
                        {
                                m_rpcResponse.CallRpc(this, UnityEngine.Networking.CommandContext.Sender, default(GUID), TrainNotificationHelper.Response.CannotSurface);
                                return;
                        }
                        if (closestSite.Train != null && closestSite.Train != wagons.Train)
                        {
                                m_rpcResponse.CallRpc(this, UnityEngine.Networking.CommandContext.Sender, closestSite.SceneId, TrainNotificationHelper.Response.SiteOccupied);
                                return;
                        }
                        SendResponseToCrew(wagons.Crew, closestSite.SceneId, TrainNotificationHelper.Response.Surfacing, UnityEngine.Networking.CommandContext.Player);
                        return;
                }

                // With a working drill the train makes an emergency exit. A broken or missing
                // drill answers Destroyed, and the train is not acted on.
                if (command == CallDrillshipBehaviour.Command.Underground)
                {
                        if (DrillshipExtensions.TryGetDrill(wagons.Train, out DrillHealth drill) && drill.IsFunctional)
                        {
                                wagons.Train.EmergencyExit();
                                SendResponseToCrew(wagons.Crew, wagons.Train.Location.SceneId, TrainNotificationHelper.Response.SendUnderground, UnityEngine.Networking.CommandContext.Player);
                                return;
                        }
                        SendResponseToCrew(wagons.Crew, wagons.Train.Location.SceneId, TrainNotificationHelper.Response.Destroyed, UnityEngine.Networking.CommandContext.Player);
                }
        }

        /// <summary>
        /// Adds one system chat message, whose first argument is false only for SendUnderground.
        /// Then every crew member with a client connection gets the response RPC, and members
        /// without one are skipped.
        /// </summary>
        private void SendResponseToCrew(TrainCrew crew, GUID landingSite, TrainNotificationHelper.Response responseIndex, UnityEngine.GameObject player)
        {
                TrainNotificationHelper.AddSystemChatMessage(responseIndex != TrainNotificationHelper.Response.SendUnderground, landingSite, player, m_device.Name);
                foreach (NetworkReference<TrainCrewMember> member in crew.Crew)
                {
                        if (member.Value.connectionToClient != null)
                        {
                                m_rpcResponse.CallRpc(this, member.Value.connectionToClient, landingSite, responseIndex);
                        }
                }
        }

        /// <summary>
        /// Runs on the client that receives m_rpcResponse and turns the response into a
        /// notification.
        /// </summary>
        private void OnResponse(GUID landingSite, TrainNotificationHelper.Response responseIndex)
        {
                TrainNotificationHelper.AddNotification(responseIndex, landingSite);
        }

        /// <summary>
        /// Uses the level of the detector's primary zone, or the train's travel level when the zone
        /// gives -1. It keeps sites on that level that are free or held by this train and reachable
        /// by the drillship, then picks the nearest. The return value only says whether the level
        /// matched the train's; the caller checks the site separately.
        /// </summary>
        public bool TryGetGetClosestSiteToPlayer(Train train, float maxDist, out LandingSite landingSite)
        {
                int level = Island.Current.Levels.GetIslandLevel(m_detector.PrimaryZone);
                if (level == -1)
                {
                        level = train.TravelLevel;
                }
                System.Collections.Generic.HashSetReader<CellNode> reachableNodes = UnityEngine.UnityObjectExtensions.TryGetComponentSafe<DrillshipReachability>(train).ReachableNodes;
                // Squared distances avoid square roots. With maxDist 1000 the limit is 1,000,000,
                // so a site offset by 600 and 800 gives exactly 1,000,000 and is not picked,
                // because the comparison is strict.
                float closestSqrDistance = maxDist * maxDist;
                landingSite = null;
                foreach (LandingSite site in TrackingBehaviour<LandingSite>.Instances)
                {
                        if (site.IslandLevel != level)
                                continue;
                        if (site.Train != null && site.Train != train)
                                continue;
                        if (!reachableNodes.Contains(site.Node))
                                continue;

                        // Distance is measured on the horizontal plane, from this object's X and Z
                        // to the site's TravelPosition.
                        float sqrDistance = (VectorExtensions.GetXZ(gameObject.transform.position) - site.TravelPosition).sqrMagnitude;
                        if (sqrDistance < closestSqrDistance)
                        {
                                closestSqrDistance = sqrDistance;
                                landingSite = site;
                        }
                }
                return level == train.TravelLevel;
        }

        public float   Progress
        {
                get
                {
                        // Reports 0 while no command is held, because Invalid falls outside the
                        // array.
                        if ((byte)m_currentCommand >= m_progress.Length)
                                return 0f;
                        return m_progress[(int)m_currentCommand].Progress;
                }
        }
        public CallDrillshipBehaviour.Command CurrentCommand { get { return m_currentCommand; } }
        [NotNull]
        [UnityEngine.SerializeField] private ZoneDetector               m_detector;
        [NotNull]
        [UnityEngine.Tooltip("Device controlling the drillship (e.g. Boiler, HandComputer")]
        [UnityEngine.SerializeField] private ItemDefinition             m_device;
        [NotNull]
        [UnityEngine.Tooltip("Progess window templates: Surface, Underground, ToPlayer")]
        [UnityEngine.SerializeField] private ProgressWindowUi        [] m_progressTemplates = new ProgressWindowUi[ModeCount];
        [UnityEngine.SerializeField] private float                    m_duration = 5f;
        private ProgressWindowHelper     [] m_progress = new ProgressWindowHelper[ModeCount];
        private TrainCrewMember          m_crewMember;
        private TrainWagons              m_train;
        private CallDrillshipBehaviour.Command m_currentCommand = CallDrillshipBehaviour.Command.Invalid;
        /// <summary>
        /// Matches the three commands below Invalid. It sizes both progress arrays and bounds the
        /// index checks.
        /// </summary>
        private static readonly int ModeCount = 3;
        private static readonly RpcCall<CallDrillshipBehaviour, GUID, TrainNotificationHelper.Response> m_rpcResponse =
                new RpcCall<CallDrillshipBehaviour, GUID, TrainNotificationHelper.Response>((comp, data) => comp.OnResponse(data.Item1, data.Item2), false, 0, 0);
        private static readonly CommandCall<CallDrillshipBehaviour, CallDrillshipBehaviour.Command> m_cmdCallDrillship =
                new CommandCall<CallDrillshipBehaviour, CallDrillshipBehaviour.Command>((comp, data) => comp.OnCmdCallDrillship(data), false, 0, 0);
        /// <summary>
        /// Byte values index the progress arrays directly. None is another name for Invalid.
        /// </summary>
        public enum Command : byte
        {
                Surface     = 0x00000000,
                Underground = 0x00000001,
                ToPlayer    = 0x00000002,
                Invalid     = 0x000000FF,
                None        = Invalid,
        }
}

public class CameraApp : UnityEngine.MonoBehaviour, IComputerAppRuntime
{
        private void Update()
        {
                // True only for the local player holding the hand computer as the active tool. The
                // details UI further needs the app to be deployed and a target under the camera.
                bool isComputerActive = m_input.isLocalPlayer && m_input.Tools.ActiveTool != null && m_input.Tools.ActiveTool.Item == m_input.HandComputerItem;
                if (isComputerActive && m_isDeployed && TryGetUi(out UnityEngine.Component provider, out DetailsUi prefab, out UnityEngine.Component target))
                {
                        HandleInput(target as IHelpProvider);
                        SetDetailsUi(prefab);
                        // When the target does not fit the UI, the instance is hidden and dropped,
                        // but m_activePrefab stays set. SetDetailsUi then returns early for the
                        // same prefab, so the UI stays hidden until a different prefab or none is
                        // requested.
                        if (m_activeInstance != null && !m_activeInstance.TryUpdateUi(target, m_input.Tools.ToolInput))
                        {
                                UnityEngine.Debug.LogError(string.Format("GameObject '{0}' provided incompatible Target '{1}' and UI Prefab'{2}'. UI Prefab requires Target of type: '{3}'.", provider, target, prefab, m_activeInstance.TargetType.Name), provider);
                                m_activeInstance.gameObject.SetActive(false);
                                m_activeInstance = null;
                        }
                }
                else
                {
                        SetDetailsUi(null);
                }

                if (isComputerActive)
                {
                        // The app's own crosshair is shown while deployed; otherwise the hand
                        // computer's prefab crosshair is restored.
                        m_input.Tools.ActiveTool.CrosshairPrefab = m_isDeployed ? m_crosshair : m_input.HandComputerItem.Prefab.CrosshairPrefab;
                }
        }

        /// <summary>
        /// An IDetailsUiProvider with a prefab under the camera takes priority. Otherwise, if a
        /// default UI is set, any help provider hit becomes the target, with this component
        /// reported as the provider.
        /// </summary>
        private bool TryGetUi(out UnityEngine.Component provider, out DetailsUi prefab, out UnityEngine.Component target)
        {
                if (Help.RaycastComponent<IDetailsUiProvider>(m_camera.transform, out IDetailsUiProvider detailsProvider) && detailsProvider.Prefab != null)
                {
                        provider = (UnityEngine.Component)detailsProvider;
                        prefab = detailsProvider.Prefab;
                        target = detailsProvider.Target;
                        return true;
                }
                if (m_defaultProvider != null && Help.Raycast(m_camera.transform, out IHelpProvider helpProvider))
                {
                        provider = this;
                        prefab = m_defaultProvider;
                        target = (UnityEngine.Component)helpProvider;
                        return true;
                }
                provider = null;
                prefab = null;
                target = null;
                return false;
        }

        /// <summary>
        /// Requesting the prefab already active does nothing. Otherwise the old instance is hidden
        /// and its renderers are removed from the hands, and the new instance is shown with its
        /// renderers added.
        /// </summary>
        private void SetDetailsUi(DetailsUi uiPrefab)
        {
                if (m_activePrefab == uiPrefab)
                        return;

                if (m_activeInstance != null)
                {
                        m_input.Tools.Hands.AdditionalRenderers = System.Collections.Generic.ArrayReader<UnityEngine.Renderer>.Empty;
                        m_activeInstance.gameObject.SetActive(false);
                }
                m_activePrefab = uiPrefab;
                m_activeInstance = uiPrefab != null ? GetCachedInstance(uiPrefab) : null;
                if (m_activeInstance != null)
                {
                        m_activeInstance.gameObject.SetActive(true);
                        m_input.Tools.Hands.AdditionalRenderers = m_activeInstance.Renderers;
                }
        }

        /// <summary>
        /// One instance per prefab is created under m_uiRoot at its position and rotation, then
        /// reused on later calls.
        /// </summary>
        private DetailsUi GetCachedInstance(DetailsUi uiPrefab)
        {
                if (!m_uiInstances.TryGetValue(uiPrefab, out DetailsUi instance))
                {
                        instance = UnityEngine.Object.Instantiate(uiPrefab, m_uiRoot.position, m_uiRoot.rotation, m_uiRoot);
                        m_uiInstances.Add(uiPrefab, instance);
                }
                return instance;
        }

        /// <summary>
        /// Alt fire toggles archive help for the target. When the target is not an IHelpProvider,
        /// the cast gives null and a fresh help raycast is tried instead; the photo sound plays
        /// only when a target is found.
        /// </summary>
        private void HandleInput(IHelpProvider target)
        {
                if (m_input.Tools.ToolInput != null && m_input.Tools.ToolInput.HasInput && m_input.Tools.ToolInput.AltFire.triggered)
                {
                        if (target != null || Help.Raycast(m_camera.transform, out target))
                        {
                                if (m_photoAudio != null)
                                {
                                        m_photoAudio.Play();
                                }
                                ArchiveHelp.Toggle(target.HelpCommand);
                        }
                }
        }

        bool IComputerAppRuntime.PersistentState { get { return true; } }
        /// <summary>
        /// Only isOn is kept; it decides whether the details UI and the app's crosshair are used.
        /// </summary>
        void IComputerAppRuntime.SetState(bool isOn, bool isInitialState, bool isLocalPlayer)
        {
                m_isDeployed = isOn;
        }
        public ComputerAppItem Item { get { return m_item; } }
        public bool            IsAvailable { get { return true; } }
        public bool            IsOn { get { return m_isDeployed; } }
        [NotNull]
        [UnityEngine.SerializeField] private ComputerAppItem    m_item;
        [NotNull]
        [UnityEngine.SerializeField] private UnityEngine.Camera m_camera;
        [NotNull]
        [UnityEngine.SerializeField] private ToolbarInput       m_input;
        [NotNull]
        [UnityEngine.SerializeField] private UnityEngine.RectTransform m_crosshair;
        [UnityEngine.SerializeField] private UnityEngine.AudioSource   m_photoAudio;
        [NotNull]
        [UnityEngine.SerializeField] private UnityEngine.Transform     m_uiRoot;
        [UnityEngine.SerializeField] private DetailsUi<IHelpProvider>  m_defaultProvider;
        /// <summary>
        /// Maps each details UI prefab to its single spawned instance.
        /// </summary>
        private System.Collections.Generic.Dictionary<DetailsUi, DetailsUi> m_uiInstances = new System.Collections.Generic.Dictionary<DetailsUi, DetailsUi>(4);
        private bool                     m_isDeployed;
        private DetailsUi                m_activePrefab;
        private DetailsUi                m_activeInstance;
}
