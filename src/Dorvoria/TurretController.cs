/*
 * Lets a player at a wagon's turret station aim and fire one of the train's turrets over the
 * network. The client that has input reads look, fire and button actions in UpdateLocal and sends
 * them to the server as commands. The server applies them to the active turret in
 * UpdateServerInput and relays the state to other clients, which interpolate yaw and pitch between
 * updates. OnActiveTurretChanging is the single place that swaps the active turret, moving weapon
 * and damage subscriptions and the turret's RemoteController claim; the set-turret command,
 * deserialization and OnDisable all route through it. The saved turret is persisted and is
 * preferred when the camera opens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Networking;

/// <summary>
/// Persists the saved turret as a reference, which is restored through LateLoad.
/// </summary>
public class TurretController : NetworkBehaviour, IPersistentBehaviourLateLoad<DataTurretController>
{
    /// <summary>
    /// Scales look input per axis; UpdateLocal multiplies it further by field of view divided by
    /// 60.
    /// </summary>
    [SerializeField]
    private Vector2 m_sensitivity = Vector2.one;
    [SerializeField]
    [Tooltip("Useful for weapons like mortar")]
    private float m_aimDistance = 30f;

    [NotNull]
    [SerializeField]
    private ActiveUsers m_activeUsers;
    [NotNull]
    [SerializeField]
    private GameObject m_cameraRoot;
    [NotNull]
    [SerializeField]
    private Camera m_camera;
    [NotNull]
    [SerializeField]
    private InputComponent m_input;
    [NotNull]
    [SerializeField]
    private InputActionReference m_nextTurret;
    [NotNull]
    [SerializeField]
    private InputActionReference m_previousTurret;
    [NotNull]
    [SerializeField]
    private InputActionReference m_exit;
    [NotNull]
    [SerializeField]
    private InputActionReference m_toggleDeploy;
    [NotNull]
    [SerializeField]
    private InputActionReference m_assignTurret;
    [NotNull]
    [SerializeField]
    private InputActionReference m_look;
    [NotNull]
    [SerializeField]
    private InputActionReference m_fire;
    [NotNull]
    [SerializeField]
    private InputActionReference m_altFire;
    [NotNull]
    [SerializeField]
    private InputActionReference m_reload;
    [NotNull]
    [SerializeField]
    private InputActionReference m_nextAmmo;
    [NotNull]
    [SerializeField]
    private InputActionReference m_prevAmmo;
    [NotNull]
    [SerializeField]
    private InputActionReference m_openMap;
    [NotNull]
    [SerializeField]
    private InputActionReference m_openMapAlt;
    [NotNull]
    [SerializeField]
    private GameObjectEvents m_events;
    [SerializeField]
    private ShakeSource m_shake;
    private Turret m_activeTurret;
    private Turret m_savedTurret;
    private PackableModule m_packModule;
    private HelperTurretDrone m_drone;
    /// <summary>
    /// On the controlling client this is filled from input actions, on the server it is replaced by
    /// OnCmdInput, and on observers it is set by OnRpcState.
    /// </summary>
    private InputData m_inputData;
    private EventCachedSubscriber<DamageDealtEvent> m_turretDamageDealt;
    private EventCachedSubscriber<DamageEvent> m_turretDamageReceived;
    private EventInstance<DamageDealtEvent> m_damageDealtController;
    private EventInstance<DamageIndicatorEvent> m_damageIndicatorEvent;
    private MapUi m_mapUi;

    /// <summary>
    /// Window in seconds during which the server retries an ammo switch or reload every frame until
    /// it succeeds.
    /// </summary>
    private const float m_maxCounter = 0.2f;
    [SerializeField]
    private float m_rpcSendInterval = 0.05f;
    /// <summary>
    /// Starts at MaxValue so that on the server the first frame already exceeds the send interval
    /// and sends state immediately.
    /// </summary>
    private float m_rpcElapsedTime = float.MaxValue;
    private float m_nextAmmoCounter;
    private float m_prevAmmoCounter;
    private float m_reloadCounter;
    /// <summary>
    /// Yaw and pitch at the moment the last state RPC arrived, used as the start point of observer
    /// interpolation.
    /// </summary>
    private Vector2 m_yawPitchStart;

    [Display(146)]
    public Turret ActiveTurret => m_activeTurret;
    [Display(152)]
    public Turret SavedTurret => m_savedTurret;
    public PackableModule PackableModule => m_packModule;
    public HelperTurretDrone Drone => m_drone;
    public Camera Camera => m_camera;
    /// <summary>
    /// Returns the first active user, or a null reference when there are none.
    /// </summary>
    public NetworkReference<User> ActiveUser => m_activeUsers.UserCount > 0 ? m_activeUsers.Users[0] : (NetworkReference<User>)(User)null;
    public bool HasActiveTurret => m_activeTurret != null;
    /// <summary>
    /// True only when the turret's RemoteController is this GameObject, so a controller can point
    /// at a turret without controlling it.
    /// </summary>
    public bool IsControllingTurret => m_activeTurret != null && m_activeTurret.RemoteController == gameObject;
    /// <summary>
    /// Deployed means there is an active turret, any pack module is opened, and any drone is in the
    /// Working state.
    /// </summary>
    public bool IsTurretDeployed => m_activeTurret != null && 
        (m_packModule == null || m_packModule.IsOpened) &&
        (m_drone == null || m_drone.Drone.CurrentState == HelperDroneState.Working);
    public bool IsReloading => m_reloadStart + m_reloadDuration > Time.timeAsDouble;
    /// <summary>
    /// For example, start 10, duration 2 and time 11 give 0.5; a zero duration reports 1, meaning
    /// no reload in progress.
    /// </summary>
    public float ReloadProgress => m_reloadDuration > 0f ? 
        Mathf.Clamp01((float)((Time.timeAsDouble - m_reloadStart) / m_reloadDuration)) : 1f;
    public bool IsMapActive => m_mapUi != null && m_mapUi.isActiveAndEnabled;
    public InputData Input => m_inputData;

    private WeaponEventDelegate m_weaponEvent;
    private float m_reloadDuration;
    private double m_reloadStart;
    private User m_localUser;

    private void Awake()
    {
        // The delegate is created once and reused, so the same instance is added to and removed
        // from each turret's Weapon.Event.
        m_weaponEvent = Weapon_Event;
        m_turretDamageDealt = new EventCachedSubscriber<DamageDealtEvent>(OnTurretDamageDealt);
        m_turretDamageReceived = new EventCachedSubscriber<DamageEvent>(OnTurretDamageReceived);
        m_damageDealtController = m_events.GetEvent<DamageDealtEvent>();
        m_damageIndicatorEvent = m_events.GetEvent<DamageIndicatorEvent>();
    }

    private void OnDisable()
    {
        // Passing null releases this controller's claim on the turret and drops its subscriptions.
        OnActiveTurretChanging(null, false);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Writes active turret, saved turret, then control flag; OnDeserialize must read in this
        // same order.
        writer.WriteNetworkIdentity(m_activeTurret != null ? m_activeTurret.netIdentity : null);
        writer.WriteNetworkIdentity(m_savedTurret != null ? m_savedTurret.netIdentity : null);
        writer.WriteBool(IsControllingTurret);

        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // A null identity, or one without a Turret, yields null.
        var activeTurret = reader.ReadNetworkIdentity().TryGetComponentSafe(out Turret turret) ? turret : null;
        var savedTurret = reader.ReadNetworkIdentity().TryGetComponentSafe(out turret) ? turret : null;
        bool take = reader.ReadBool();

        // Routed through OnActiveTurretChanging so that client-side subscriptions and the
        // RemoteController claim mirror the server.
        OnActiveTurretChanging(activeTurret, take);
        m_savedTurret = savedTurret;
    }

    private void Update()
    {
        if (m_input.HasInput)
        {
            UpdateLocal();
        }
        else if (!isServer)
        {
            if (m_activeTurret != null && IsControllingTurret)
            {
                m_rpcElapsedTime += Time.deltaTime;
                // value climbs from 0 to 1 as time since the last state RPC approaches the send
                // interval; 0.025s into a 0.05s interval gives 0.5. LerpAngle then takes the
                // shorter way around 360 degrees.
                float value = Mathf.InverseLerp(0f, m_sendInterval, m_rpcElapsedTime);
                m_activeTurret.YawPitch = new Vector2(Mathf.LerpAngle(m_yawPitchStart.x, m_inputData.YawPitch.x, value), Mathf.LerpAngle(m_yawPitchStart.y, m_inputData.YawPitch.y, value));
            }
        }

        if (isServer)
        {
            // Try to work around users not being cleared.
            bool hasControl = m_activeUsers.UserCount > 0;
            bool hasRemote = IsControllingTurret;
            // With no users left, the turret reverts to the saved one and control is released.
            // With users but an unclaimed turret, control is taken back. Marking all dirty bits
            // resends the full state.
            if (!hasControl && (m_activeTurret != m_savedTurret || hasRemote))
            {
                OnActiveTurretChanging(m_savedTurret, false);
                SetDirtyBit(uint.MaxValue);
            }
            else if (hasControl && m_activeTurret != null && m_activeTurret.RemoteController == null)
            {
                m_activeTurret.RemoteController = gameObject;
                SetDirtyBit(uint.MaxValue);
            }

            if (IsControllingTurret && IsTurretDeployed)
            {
                UpdateServerInput();
            }
        }

        // The camera shows only for the local player whose UseObject is this ActiveUsers, and it
        // is hidden while the map is open.
        bool canControl = Player.Local.TryCacheComponentSafe(out m_localUser) && m_localUser.UseObject.Equals(m_activeUsers);
        if (canControl && !m_cameraRoot.activeSelf && !IsMapActive)
        {
            ActivateCamera();
        }
        else if (m_cameraRoot.activeSelf && (!canControl || IsMapActive))
        {
            m_cameraRoot.SetActive(false);
        }
    }

    private void LateUpdate()
    {
        if (m_input.HasInput && m_activeTurret != null)
        {
            // Runs after all Update calls, so the camera matches the turret's camera transform for
            // this frame.
            m_cameraRoot.transform.SetPositionAndRotation(m_activeTurret.CameraTransform.position, m_activeTurret.CameraTransform.rotation);
        }
    }

    private void UpdateLocal()
    {
        if (m_exit.action.triggered)
        {
            if (Player.Local.TryCacheComponentSafe(out m_localUser))
            {
                // Exiting asks the local user to use nothing.
                m_localUser.Use(null);
            }
        }

        // Requiring both triggered and WasPressedThisFrame limits cycling to the press edge.
        if (m_nextTurret.action.triggered && m_nextTurret.action.WasPressedThisFrame())
        {
            ActivateNextTurretLocal(true, m_nextTurret.action.WasPressedThisFrame());
        }

        if (m_previousTurret.action.triggered && m_previousTurret.action.WasPressedThisFrame())
        {
            ActivateNextTurretLocal(false, m_previousTurret.action.WasPressedThisFrame());
        }

        if (IsControllingTurret)
        {
            if (m_toggleDeploy.action.triggered)
            {
                m_cmdToggleOpen.CallCommand(this);
            }
        }

        if (m_assignTurret.action.triggered)
        {
            // Saves the currently active turret as the preferred one.
            CmdSetTurret(m_activeTurret, true);
        }

        if (m_openMap.action.triggered || m_openMapAlt.action.triggered)
        {
            var window = UiScreenManager<GameWindowManager>.Instance.Open(GameWindows.Map, m_activeUsers);
            if (window.gameObject.TryGetComponentInChildren(out m_mapUi) && m_activeTurret != null)
            {
                // The map opens at the island level containing the turret's position.
                int level = Island.Current.Levels.GetIslandLevel(m_activeTurret.transform.position);
                m_mapUi.SetLevel(level, true);
            }
        }

        if (IsControllingTurret && IsTurretDeployed)
        {
            // At a 30 degree field of view, look speed is halved, so zoomed views turn more
            // finely.
            float sensitivityModifier = m_camera.fieldOfView / 60f;
            var look = m_look.action.ReadValue<Vector2>();
            m_activeTurret.YawPitch += look * m_sensitivity * sensitivityModifier;
            // AimTarget is computed locally for immediate feedback; the server recomputes it from
            // the received yaw and pitch.
            m_activeTurret.AimTarget = m_activeTurret.AimOrigin.Position + m_activeTurret.CameraTransform.forward * m_aimDistance;

            m_inputData.Fire = m_fire.action.IsPerformed();
            m_inputData.AltFire = m_altFire.action.IsPerformed();
            m_inputData.YawPitch = m_activeTurret.YawPitch;

            if (m_reload.action.triggered)
            {
                m_cmdReload.CallCommand(this);
            }

            if (m_nextAmmo.action.triggered && m_nextAmmo.action.WasPressedThisFrame())
            {
                m_cmdNextAmmo.CallCommand(this);
            }

            if (m_prevAmmo.action.triggered && m_prevAmmo.action.WasPressedThisFrame())
            {
                m_cmdPrevAmmo.CallCommand(this);
            }

            // A host skips the command because UpdateServerInput reads m_inputData directly.
            if (!isServer)
            {
                m_cmdInput.CallCommand(this, m_inputData);
            }
        }
    }

    private void UpdateServerInput()
    {
        m_activeTurret.Weapon.IsFiring = m_inputData.Fire;
        m_activeTurret.Weapon.IsCharging = m_inputData.AltFire;
        m_activeTurret.YawPitch = m_inputData.YawPitch;
        m_activeTurret.AimTarget = m_activeTurret.AimOrigin.Position + m_activeTurret.CameraTransform.forward * m_aimDistance;

        // Hacked on buttons. Should be abilities for better feel. Meh.
        if ((m_nextAmmoCounter -= Time.deltaTime) > 0f)
        {
            OnServerSwitchAmmo(true);
        }
        if ((m_prevAmmoCounter -= Time.deltaTime) > 0f)
        {
            OnServerSwitchAmmo(false);
        }
        if ((m_reloadCounter -= Time.deltaTime) > 0f)
        {
            OnServerReload();
        }

        // An empty turret reloads automatically.
        if (!m_activeTurret.HasAmmo)
        {
            m_activeTurret.Weapon.Reloader.Reload();
        }

        m_rpcElapsedTime += Time.deltaTime;
        // State is broadcast at most once per send interval and only while someone is using the
        // station.
        if (m_activeUsers.UserCount > 0 && m_rpcElapsedTime > m_rpcSendInterval)
        {
            m_rpcElapsedTime = 0f;
            m_rpcState.CallRpc(this, m_inputData);
        }
    }

    public override bool ValidateCommand(NetworkConnection sender, int cmdHash)
    {
        // Every command on this component is accepted only from a player who is an active user of
        // the station.
        return m_activeUsers.IsActiveUser(CommandContext.Player, ValidationFlags.Default);
    }

    private void ActivateCamera()
    {
        // This allows us to press the window button and switch what turret is active swiftly.
        m_cameraRoot.SetActive(true);
        // Prefers the saved turret, otherwise the turret closest to the local player.
        var turret = m_savedTurret;
        if (turret == null)
        {
            // The shared static list is borrowed for the scope of this using block.
            using var clear = m_tmpTurrets.Temporary();
            LoadTurrets(m_tmpTurrets);
            turret = m_tmpTurrets.ClosestTo(Player.Local.transform.position);
        }

        CmdSetTurret(turret, false);
        if (m_activeTurret != null)
        {
            // The camera starts at the muzzle until LateUpdate moves it to the camera transform.
            m_cameraRoot.transform.SetPositionAndRotation(m_activeTurret.Muzzle.position, m_activeTurret.Muzzle.rotation);
        }
    }

    private void ActivateNextTurretLocal(bool forward, bool wrap)
    {
        int direction = (forward ? 1 : -1);
        using var clear = m_tmpTurrets.Temporary();
        LoadTurrets(m_tmpTurrets);
        if (m_tmpTurrets.Count > 0)
        {
            // With 3 turrets and the current one at index 0, going backward gives -1, and (-1 + 3)
            // % 3 = 2. With no active turret in the list the index starts at 1, which wraps to 0
            // when there is a single turret.
            int index = m_activeTurret != null && m_tmpTurrets.TryGetIndex(m_activeTurret, out int current) ? current + direction : 1;
            
            // Math.Mod doesn't handle negative values after the modulus
            index = (index + m_tmpTurrets.Count) % m_tmpTurrets.Count;
            CmdSetTurret(m_tmpTurrets[index], false);
        }
    }

    /// <summary>
    /// Collects turrets in the parent TrainWagons module order, which sets the cycling order. A
    /// module counts only if it has a camera transform, and drone turrets count only while their
    /// drone is Working.
    /// </summary>
    private void LoadTurrets(List<Turret> turrets)
    {
        foreach (GridModule module in GetComponentInParent<TrainWagons>().GetModules())
        {
            if (module.TryGetComponent(out Turret turret) && turret.CameraTransform != null)
            {
                turrets.Add(turret);
            }
            else if (module.TryGetComponent(out HelperTurretDroneModule helper) && helper.Drone != null && 
                helper.Drone.Turret != null && helper.Drone.Turret.CameraTransform != null &&
                helper.Drone.Drone.CurrentState == HelperDroneState.Working)
            {
                turrets.Add(helper.Drone.Turret);
            }
        }
    }

    /// <summary>
    /// Static command descriptors; each lambda dispatches the received data to the matching OnCmd
    /// handler on the server.
    /// </summary>
    private static readonly CommandCall<TurretController, NetworkIdentity, bool> m_cmdSetTurret = new CommandCall<TurretController, NetworkIdentity, bool>((comp, data) => comp.OnCmdSetTurret(data.Item1, data.Item2), true, 0, 0);
    private static readonly CommandCall<TurretController, InputData> m_cmdInput = new CommandCall<TurretController, InputData>((comp, data) => comp.OnCmdInput(data), false, 1, 0);
    private static readonly CommandCall<TurretController> m_cmdNextAmmo = new CommandCall<TurretController>((comp, data) => comp.OnCmdNextAmmo(), false, 0, 0);
    private static readonly CommandCall<TurretController> m_cmdPrevAmmo = new CommandCall<TurretController>((comp, data) => comp.OnCmdPrevAmmo(), false, 0, 0);
    private static readonly CommandCall<TurretController> m_cmdReload = new CommandCall<TurretController>((comp, data) => comp.OnCmdReload(), false, 0, 0);
    private static readonly CommandCall<TurretController> m_cmdToggleOpen = new CommandCall<TurretController>((comp, data) => comp.OnCmdToggleOpen(), false, 0, 0);
    public void CmdSetTurret(Turret turret, bool save)
    {
        // A null turret is sent as a null identity, which clears the active turret on the server.
        m_cmdSetTurret.CallCommand(this, turret != null ? turret.netIdentity : null, save);
    }

    private void OnCmdSetTurret(NetworkIdentity turretIdentity, bool save)
    {
        var turret = turretIdentity.TryGetComponentSafe(out Turret comp) ? comp : null;
        // Control is taken only if the turret is unclaimed or already claimed by this controller;
        // otherwise it becomes active for viewing only.
        OnActiveTurretChanging(turret, turret != null && (turret.RemoteController == null || turret.RemoteController == gameObject));
        if (save)
        {
            m_savedTurret = m_activeTurret;
        }
        SetDirtyBit(uint.MaxValue);
    }

    private void OnActiveTurretChanging(Turret activeTurret, bool takeControl)
    {
        // The old turret's claim is released when the turret changes or control is not being
        // taken, but only if this controller holds it.
        if (m_activeTurret != null && (m_activeTurret != activeTurret || !takeControl))
        {
            // We took control since last
            if (m_activeTurret.RemoteController == gameObject)
            {
                m_activeTurret.RemoteController = null;
            }
        }

        if (m_activeTurret != activeTurret)
        {
            if (m_activeTurret != null)
            {
                m_activeTurret.Weapon.Event -= m_weaponEvent;
            }
            
            // Resetting the reload window makes IsReloading false and ReloadProgress 1 for the new
            // turret.
            m_reloadStart = 0d;
            m_reloadDuration = 0f;

            m_activeTurret = activeTurret;
            m_activeTurret.TryGetComponentSafe(out m_packModule);
            m_activeTurret.TryGetComponentSafe(out m_drone);
            // Damage subscriptions follow the new turret's GameObject.
            m_turretDamageDealt.UpdateSubscription(m_activeTurret.GetGameObject());
            m_turretDamageReceived.UpdateSubscription(m_activeTurret.GetGameObject());
            if (m_activeTurret != null)
            {
                m_activeTurret.Weapon.Event += m_weaponEvent;
            }
        }

        // The claim is taken last, after any release of the previous turret.
        if (m_activeTurret != null && takeControl && m_activeTurret.RemoteController != gameObject)
        {
            m_activeTurret.RemoteController = gameObject;
        }
    }

    /// <summary>
    /// Runs on the server only. A reload records its duration locally and sends it to the first
    /// user's connection. A fire shakes locally and sends a shake RPC to that same connection.
    /// </summary>
    private void Weapon_Event(WeaponEventKind eventType, ref AmmoStats stats)
    {
        if (NetworkServer.active)
        {
            if (eventType == WeaponEventKind.Reload && m_activeUsers.UserCount > 0)
            {
                float dur = m_activeTurret.Weapon.Reloader.ReloadDuration;
                OnRpcReload(dur);
                m_rpcReload.CallRpc(this, m_activeUsers.Users[0].Value.connectionToClient, dur);
            }
            else if (eventType == WeaponEventKind.Fire && m_shake != null && m_activeTurret.ShakeData != null && m_activeUsers.UserCount > 0)
            {
                ApplyShake();
                m_rpcShake.CallRpc(this, m_activeUsers.Users[0].Value.connectionToClient);
            }
        }     
    }

    private void ApplyShake()
    {
        // Only a client with input shakes, so hosts and the controlling client react while others
        // do not.
        if (m_input.HasInput)
        {
            m_shake.Shake = m_activeTurret.ShakeData;
            m_shake.Restart();
        }
    }

    private void OnTurretDamageDealt(DamageDealtEvent eventArgs)
    {
        // Re-raises damage dealt by the turret as this object's own event.
        m_damageDealtController.Raise(ref eventArgs);
    }

    private void OnTurretDamageReceived(DamageEvent obj)
    {
        var evt = new DamageIndicatorEvent()
        {
            Damage = obj.Damage,
            WorldDir = obj.Source != null ? (obj.Source.transform.position - transform.position) : new Vector3()
        };
        // Each user with a client connection gets its own indicator RPC; users without one are
        // skipped.
        foreach (var user in m_activeUsers.Users)
        {
            var conn = user.Value.connectionToClient;
            if (conn == null)
                continue;

            m_rpcDamageIndicator.CallRpc(conn, this, evt);
        }
    }

    private void OnCmdInput(InputData data)
    {
        // Replaces the whole input state; UpdateServerInput applies it each frame while
        // controlling and deployed.
        m_inputData = data;
    }

    private void OnCmdNextAmmo()
    {
        m_nextAmmoCounter = m_maxCounter;
        OnServerSwitchAmmo(forward: true);
    }

    private void OnCmdPrevAmmo()
    {
        m_prevAmmoCounter = m_maxCounter;
        OnServerSwitchAmmo(forward: false);
    }

    private void OnCmdReload()
    {
        m_reloadCounter = m_maxCounter;
        OnServerReload();
    }

    /// <summary>
    /// Toggles a pack module, and for a drone with a destination, orders its return and posts a
    /// chat message.
    /// </summary>
    private void OnCmdToggleOpen()
    {
        if (m_packModule != null)
        {
            m_packModule.ToggleOpen();
        }
        if (m_drone != null && m_drone.Drone.HasDestination)
        {
            m_drone.Drone.Return();
            m_drone.Drone.Module.AddSystemChatMessage(false, CommandContext.Player);
        }
    }

    private void OnServerSwitchAmmo(bool forward)
    {
        if (m_activeTurret.Weapon.Reloader.SwitchAmmo(forward))
        {
            // A successful switch clears all three counters, including the reload retry, so a
            // pending reload stops retrying.
            m_nextAmmoCounter = 0f;
            m_prevAmmoCounter = 0f;
            m_reloadCounter = 0f;
        }
    }

    private void OnServerReload()
    {
        if (m_activeTurret.Weapon.Reloader.Reload())
        {
            m_reloadCounter = 0f;
        }
    }

    private void OnRpcState(InputData data)
    {
        // The controlling user's own client keeps its local input and ignores the echo.
        if (m_activeUsers.Contains(Player.Local))
            return;

        // Interpolation starts from the turret's current angles, or jumps straight to the received
        // angles without a turret.
        m_yawPitchStart = m_activeTurret != null ? m_activeTurret.YawPitch : data.YawPitch;
        m_inputData = data;
        m_rpcElapsedTime = 0f;
    }

    private void OnRpcShake()
    {
        ApplyShake();
    }

    private void OnRpcReload(float data)
    {
        // Reached directly on the server from Weapon_Event and on the user's client through
        // m_rpcReload.
        m_reloadDuration = data;
        m_reloadStart = Time.timeAsDouble;
    }

    private static readonly RpcCall<TurretController, InputData> m_rpcState = new RpcCall<TurretController, InputData>((comp, data) => comp.OnRpcState(data), true, 1, 0);
    private static readonly RpcCall<TurretController> m_rpcShake = new RpcCall<TurretController>((comp, data) => comp.OnRpcShake(), true, 1, 0);
    private static readonly RpcCall<TurretController, float> m_rpcReload = new RpcCall<TurretController, float>((comp, data) => comp.OnRpcReload(data), true, 1, 0);
    /// <summary>
    /// On the receiving client, raises the damage indicator event locally.
    /// </summary>
    private static readonly RpcProxySite<TurretController, DamageIndicatorEvent> m_rpcDamageIndicator = new RpcProxySite<TurretController, DamageIndicatorEvent>((comp, data) => comp.m_damageIndicatorEvent.Raise(ref data), 1, 0, false);

    void IPersistentBehaviourBase<DataTurretController>.Save(DataTurretController data)
    {
        // Stores the saved turret as a persistent reference.
        data.SavedTurret = m_savedTurret.SaveReference();
    }

    void IPersistentBehaviourLateLoad<DataTurretController>.LateLoad(DataTurretController data)
    {
        m_savedTurret = data.SavedTurret.LoadReference<Turret>();
    }

    /// <summary>
    /// Compact input packet of one byte holding two flag bits plus two 16-bit angles, five bytes in
    /// total.
    /// </summary>
    public struct InputData : INetworkSerializable
    {
        public bool Fire;
        public bool AltFire;
        public Vector2 YawPitch;

        public void Serialize(NetworkWriter writer)
        {
            SmallBitFieldBuffer buffer = new SmallBitFieldBuffer();
            buffer.Write(Fire);
            buffer.Write(AltFire);
            writer.WriteByte((byte)buffer.BitField.Bits);
            writer.WriteAngle16(YawPitch.x);
            writer.WriteAngle16(YawPitch.y);
        }

        public void Deserialize(NetworkReader reader)
        {
            // Flags and angles must be read in the same order Serialize wrote them.
            SmallBitFieldBuffer buffer = new SmallBitFieldBuffer((ulong)reader.ReadByte());
            Fire = buffer.Read();
            AltFire = buffer.Read();
            YawPitch.x = reader.ReadAngle16();
            YawPitch.y = reader.ReadAngle16();
        }
    }

    /// <summary>
    /// Scratch list shared by every instance, preallocated for 32 turrets.
    /// </summary>
    private static readonly List<Turret> m_tmpTurrets = new List<Turret>(32);
}
