/*
 * Runs a player's downed, dead, revived and respawned cycle, along with disconnect handling. A
 * death event from Health downs the player. Each frame, dying progress grows by deltaTime over the
 * downed duration. On the server, reaching 1 marks full death, and passing the extra death-screen
 * delay respawns the player, or unspawns the object when it has no client connection. Server-side
 * changes run locally and are mirrored to clients through the static RPC calls, while connection,
 * full-death and progress state also sync through OnSerialize. A disconnected player outside a bed
 * is killed and unspawned after the timeout, and Save/Load persist the death state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Networking;

public class PlayerRespawn : NetworkBehaviour, IPersistentBehaviour<DataRespawn>, IPersistentBehaviourPostLoad
{
    [Tooltip("How long can be player downed before he dies.")]
    [SerializeField]
    private float m_downedDuration = 30.0f;
    [Tooltip("Delay in seconds between death and respawn screen.")]
    [SerializeField]
    private float m_deathScreenDelay = 5.0f;
    [Tooltip("Timeout in seconds for client to reconnect")]
    [SerializeField]
    private float m_timeout = 3 * 60.0f;

    [NotNull]
    [SerializeField]
    private Health m_health;
    [NotNull]
    [SerializeField]
    private BedSleeper m_sleeper;
    [NotNull]
    [SerializeField]
    private TrainCrewMember m_member;

    [NotNull]
    [SerializeField]
    private InputComponent m_gameInput;
    [NotNull]
    [SerializeField]
    private InputActionReference m_requestRespawn;
    [NotNull]
    [SerializeField]
    private InputActionReference m_debugRevive;

    [NotNull]
    [SerializeField]
    private Collider m_reviveCollider;
    [NotNull]
    [Tooltip("Object enabled when player is connected")]
    [SerializeField]
    private Behaviour m_connected;

    [NotNull]
    [SerializeField]
    private GameObjectEvents m_events;

    /// <summary>
    /// Event handler for health death event.
    /// </summary>
    private EventSubscriber<DeathEvent> m_deathHandler;

    /// <summary>
    /// Starts true, but PostLoad clears it so that loaded players count as disconnected until
    /// OnConnected runs.
    /// </summary>
    private bool m_isConnected = true;
    /// <summary>
    /// Set when the object is destroyed, and cleared by revive or respawn. While set,
    /// RequestRespawn sends nothing.
    /// </summary>
    private bool m_unloading;

    private float m_disconnectTimer;
    /// <summary>
    /// This is 0 while alive and keeps growing past 1 during the death-screen delay. With 30 s
    /// downed and a 5 s delay, respawn happens at 1 + 5/30 ≈ 1.167.
    /// </summary>
    private float m_dyingProgress;
    private bool m_isFullyDead;

    /// <summary>
    /// These shared call objects route network commands and RPCs to the matching instance handler.
    /// </summary>
    private static readonly CommandCall<PlayerRespawn> m_cmdRespawn = new CommandCall<PlayerRespawn>((comp, _) => comp.OnCmdRespawn());
    private static readonly RpcCall<PlayerRespawn> m_rpcRespawn = new RpcCall<PlayerRespawn>((comp, _) => comp.OnRpcRespawn());
    private static readonly RpcCall<PlayerRespawn, NetworkIdentity> m_rpcRevive = new RpcCall<PlayerRespawn, NetworkIdentity>((comp, data) => comp.OnRpcRevive(data));
    private static readonly RpcCall<PlayerRespawn> m_rpcFullDeath = new RpcCall<PlayerRespawn>((comp, _) => comp.OnRpcFullDeath());

    public float DownedLength => m_downedDuration;

    [DisplayPlay]
    public float DyingProgress => m_health.IsDead == false ? 0.0f : m_isFullyDead == false ? Mathf.Clamp(m_dyingProgress, 0f, 0.99f) : 1f;

    [DisplayPlay]
    public bool CanRevive => m_health.IsDead && m_isFullyDead == false;

    public bool IsFullyDead => m_isFullyDead;
    public bool IsConnected => m_isConnected;

    public Collider ReviveCollider => m_reviveCollider;

    public Health Health => m_health;
    public BedSleeper Sleeper => m_sleeper;

    private void Awake()
    {
        // The handler is bound in Awake so it exists before OnEnable first subscribes it.
        m_deathHandler.Init(m_events, OnDeath);
    }

    private void OnDestroy()
    {
        Debug.Log($"Player destroyed, should happen only on exit, NetId: {netId}, Name: {name}");
        m_unloading = true;
    }

    private void OnEnable()
    {
        m_deathHandler.Subscribe();
    }

    private void OnDisable()
    {
        m_deathHandler.Unsubscribe();
        // The downed overlay is closed only for the local player, and only while its window
        // manager is still initialized.
        if (Player.Local == gameObject && UiScreenManager<OverlayWindowManager>.IsInitialized)
        {
            UiScreenManager<OverlayWindowManager>.Instance.Close(GameWindows.Downed);
        }
    }

    public override void OnStartLocalPlayer()
    {
        // A local player who joins while already dead gets the downed screen straight away.
        if (m_health.IsDead)
        {
            CloseAllScreens();
            UiScreenManager<OverlayWindowManager>.Instance.Open(GameWindows.Downed);
        }
    }

    private void Update()
    {
        UpdateDownedTimer();
        UpdateDisconnectTimer();

        if (isLocalPlayer && m_gameInput.HasInput)
        {
            UpdateInput();
        }

        // The animator flags are pushed every frame so they follow both local changes and synced
        // state.
        m_sleeper.Animator.SetBool(AnimatorHash.FullyDead, m_isFullyDead);
        m_sleeper.Animator.SetBool(AnimatorHash.Disconnected, !m_isConnected);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        var buffer = new SmallBitFieldBuffer();
        buffer.Write(m_isConnected);
        buffer.Write(m_isFullyDead);
        // The 2 flags plus 14 bits fill the ushort. Progress is halved and clamped, so values from
        // 0 to 2 fit: 1.167 is sent as 0.583, and anything above 2 saturates.
        buffer.WriteUNorm(Mathf.Clamp01(m_dyingProgress / 2f), 14);
        writer.WriteUInt16((ushort)buffer.BitField.Bits);

        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        var buffer = new SmallBitFieldBuffer(reader.ReadUInt16());
        m_isConnected = buffer.Read();
        m_isFullyDead = buffer.Read();
        // Doubling here undoes the halving in OnSerialize.
        m_dyingProgress = buffer.ReadUNorm(14) * 2f;

        m_connected.enabled = m_isConnected;
        m_sleeper.Animator.SetBool(AnimatorHash.Disconnected, !m_isConnected);
    }

    private void UpdateDownedTimer()
    {
        if (m_health.IsDead)
        {
            // Progress advances on every peer so that displays run smoothly, but only the server
            // acts on the thresholds below.
            m_dyingProgress += Time.deltaTime / m_downedDuration;
            if (NetworkServer.active)
            {
                // OnFullDeath guards itself, so calling it on every frame past 1 raises the
                // full-death event only once.
                if (m_dyingProgress >= 1f)
                {
                    OnFullDeath();
                }
                
                if (m_dyingProgress >= 1f + m_deathScreenDelay / m_downedDuration)
                {
                    // Objects without a client connection are removed rather than respawned.
                    if (netIdentity.connectionToClient == null) // Enemies, Players, ...
                    {
                        NetworkServer.UnSpawn(netIdentity);
                        gameObject.SetActive(false);
                    }
                    else
                    {
                        Respawn();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Disconnect Handler
    /// </summary>
    private void UpdateDisconnectTimer()
    {
        if (NetworkServer.active)
        {
            // Players sleeping in a bed are exempt. The timer accumulates only while this
            // condition holds, and any other frame resets it.
            if (netIdentity.connectionToClient == null && m_sleeper.Bed is null) // Disconnected
            {
                m_disconnectTimer += Time.deltaTime;
                if (m_disconnectTimer >= m_timeout)
                {
                    // Raising the death event here lets OnDeath and other listeners react before
                    // the forced full death and unspawn.
                    m_events.Raise(new DeathEvent(gameObject, DamageType.Shutdown));

                    OnFullDeath();
                    NetworkServer.UnSpawn(netIdentity);
                    gameObject.SetActive(false);
                }
            }
            else
            {
                m_disconnectTimer = 0.0f;
            }
        }
    }

    private void UpdateInput()
    {
        if (m_requestRespawn.action.triggered)
        {
            RequestRespawn();
        }

        // DEBUG: Revive
        if (NetworkServer.active && DevMode.EnabledOrEditor && m_debugRevive.action.triggered)
        {
            Revive(0.5f);
        }
    }

    public void OnConnected()
    {
        // An inactive or fully dead player is respawned, and a sleeping one is taken out of bed.
        // In either case the player is then marked connected.
        if (!gameObject.activeInHierarchy || IsFullyDead)
        {
            Respawn();
        }
        else if (m_sleeper.Bed != null)
        {
            m_sleeper.LeaveBed();
        }
        m_isConnected = true;
        m_connected.enabled = true;
        // Marking every bit dirty makes OnSerialize resend the connection state.
        SetDirtyBit(uint.MaxValue);
        m_sleeper.Animator.SetBool(AnimatorHash.Disconnected, false);
    }

    public void OnDisconnected()
    {
        m_connected.enabled = false;
        m_isConnected = false;
        SetDirtyBit(uint.MaxValue);
        m_sleeper.Animator.SetBool(AnimatorHash.Disconnected, true);
    }

    private void OnDeath(DeathEvent eventArgs)
    {
        if (isLocalPlayer)
        {
            CloseAllScreens();
            UiScreenManager<OverlayWindowManager>.Instance.Open(GameWindows.Downed);
        }

        // On the server, death becomes full death at once when the server accepts no connections
        // (NetworkServer.dontListen), or when the damage is water or lava.
        if (NetworkServer.active && (NetworkServer.dontListen || IsInstantDeath(eventArgs.DamageType)))
        {
            OnFullDeath();
        }
    }

    private bool IsInstantDeath(DamageType damageType)
    {
        return damageType == DamageType.Water
            || damageType == DamageType.Lava;
    }

    private void OnFullDeath()
    {
        // This guard makes full death, and its event, happen once until a respawn resets the flag.
        if (!m_isFullyDead)
        {
            OnRpcFullDeath();
            m_rpcFullDeath.CallRpc(this);
        }
    }

    private void OnRpcFullDeath()
    {
        m_isFullyDead = true;
        // Taking the max keeps any progress already past 1, so the death-screen delay is not
        // restarted.
        m_dyingProgress = Mathf.Max(m_dyingProgress, 1.0f);
        m_events.Raise(new PlayerFullDeathEvent());
    }

    public void KeepAlive()
    {
        // Reset or Freeze timer for this frame
        if (!m_isFullyDead)
        {
            // Caps progress at 0.45 s of downed time before full death. With a 30 s duration the
            // cap is 1 − 0.015 = 0.985, so calling this every frame holds progress below 1.
            m_dyingProgress = Mathf.Min(m_dyingProgress, 1.0f - (0.45f / m_downedDuration));
        }
    }

    public void Revive(float healthLevel, NetworkIdentity reviver = null)
    {
        // Only the server may revive; clients get the result through the RPC.
        if (!IsServer())
        {
            return;
        }

        if (CanRevive)
        {
            OnRpcRevive(reviver);
            m_rpcRevive.CallRpc(this, reviver);

            // The health level is applied after the revive handlers have reset the downed state.
            m_health.Level = healthLevel;
        }
    }

    private void OnRpcRevive(NetworkIdentity reviver)
    {
        m_unloading = false;
        m_dyingProgress = 0.0f;
        m_sleeper.Animator.SetBool(AnimatorHash.Disconnected, !m_isConnected);

        CloseAllScreens();

        m_events.Raise(new RespawnEvent(reviver));
    }

    public void RequestRespawn()
    {
        // This client-side check avoids sending a command while alive or unloading. The server
        // re-checks IsDead in OnCmdRespawn.
        if (m_unloading || m_health.IsDead == false)
        {
            return;
        }

        m_cmdRespawn.CallCommand(this);
    }

    private void OnCmdRespawn()
    {
        if (m_health.IsDead)
        {
            Respawn();
        }
    }

    public void Respawn()
    {
        if (!IsServer())
        {
            return;
        }

        // Forcing full death first means PlayerFullDeathEvent fires even when respawning from the
        // downed state, before everything resets.
        OnFullDeath();
        OnRpcRespawn();
        m_rpcRespawn.CallRpc(this);
    }

    private void OnRpcRespawn()
    {
        m_unloading = false;
        m_dyingProgress = 0.0f;
        m_isFullyDead = false;
        
        CloseAllScreens();
        SetRespawnPosition();

        m_events.Raise(new RespawnEvent());
    }

    private void CloseAllScreens()
    {
        if (isLocalPlayer)
        {
            UiScreenManager<GameWindowManager>.Instance.CloseAll();
            UiScreenManager<PriorityWindowManager>.Instance.CloseAll();
            UiScreenManager<OverlayWindowManager>.Instance.CloseAll();
        }
    }
    
    private void SetRespawnPosition()
    {
        // The player is placed on the primary drillship when possible. Otherwise it falls back to
        // a NetworkManager start position.
        if (!PlayerSafeGuard.TryResetPlayer(m_member.PrimaryDrillship, transform))
        {
            var spawn = NetworkManager.singleton.GetStartPosition();
            transform.position = spawn.position;
            transform.rotation = spawn.rotation;
        }

        // After the teleport, zones are refreshed so zone membership reflects the new position.
        if (TryGetComponent<ZoneDetector>(out var zoneDetector))
        {
            zoneDetector.RefreshZones();
        }
    }

    void IPersistentBehaviourBase<DataRespawn>.Save(DataRespawn data)
    {
        data.IsFullyDead = m_isFullyDead;
        data.DyingProgress = m_dyingProgress;
    }

    void IPersistentBehaviour<DataRespawn>.Load(DataRespawn data)
    {
        m_isFullyDead = data.IsFullyDead;
        // A player saved as fully dead loads with progress of at least 1, which keeps
        // DyingProgress and the timers consistent.
        m_dyingProgress = Mathf.Max(data.DyingProgress, data.IsFullyDead ? 1f : 0f);
    }

    void IPersistentBehaviourPostLoad.PostLoad()
    {
        m_isConnected = false;
        m_connected.enabled = false;
    }
}
