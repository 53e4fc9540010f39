/*
 * Runs one spawn point on the server. TrySpawn creates an inactive agent at the spawn location, a
 * timed routine later activates it and opens the point (OnSpawn), and a second timed routine
 * releases it and starts the cooldown (OnOpen). Despawn runs the reverse path: it closes the
 * point, eases a given agent onto the spawn location, and destroys the agent when its timer ends.
 * All these steps share m_spawningInstance and m_isSpawning, m_lastSpawn anchors both the spawn
 * and cooldown timers, and SetState drives the animator and the open and closed objects. Timers,
 * state and player count are sent to clients and kept across saves.
 */
using JetBrains.Annotations;
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using static Rock.Persistence.Version3;

public class AgentSpawner : NetworkBehaviour, IPersistentBehaviourLateLoad<DataAgentSpawner>
{
    [Tooltip("Time between triggering the spawn and actual spawn")]
    [SerializeField] private float m_spawnTime = 10.0f;
    [Tooltip("Time before new agent can be spawned after last spawn")]
    [SerializeField] private float m_cooldown = 10.0f;
    [Tooltip("Cooldown randomness")]
    [SerializeField, Range(0.0f, 1.0f)] private float m_cooldownRandom = 0.1f;
    [SerializeField] private float m_openTime = 2.0f;
    [SerializeField] private float m_despawnTime = 3.0f;
    [Tooltip("Move speed when accurately placing agent before despawn, meters per second")]
    [SerializeField] private float m_moveTowardsSpeed = 2.0f;
    [Tooltip("Rotation speed when accurately placing agent before despawn, degrees per second")]
    [SerializeField] private float m_rotateTowardsSpeed = 360.0f;
    [NotNull]
    [SerializeField] private SpawnType m_spawnType;
    [NotNull]
    [SerializeField] private Transform m_spawnLocation;
    [SerializeField] private bool m_parentAgent;

    [SerializeField] private bool m_initialStateOpen = true;
    [NotNull]
    [SerializeField] private GameObject[] m_opened = EmptyArray<GameObject>.Value;
    [NotNull]
    [SerializeField] private GameObject[] m_closed = EmptyArray<GameObject>.Value;
    [NotNull]
    [SerializeField] private GameObject[] m_openEffects = EmptyArray<GameObject>.Value;
    [NotNull]
    [SerializeField] private GameObject[] m_closeEffects = EmptyArray<GameObject>.Value;
    [NotNull]
    [SerializeField] private Animator m_animator;
    [NotNull]
    [SerializeField, Tooltip("Spawner is preferred for these prefabs")]
    private GameObject[] m_preferredPrefabs = EmptyArray<GameObject>.Value;
    /// <summary>
    /// Time.time of the last spawn event. TrySpawn sets it when a spawn starts and OnOpen sets it
    /// again when the agent is released, so SpawnProgress and then CooldownProgress are measured
    /// from it.
    /// </summary>
    private float m_lastSpawn;
    /// <summary>
    /// Per-spawn random offset added to Cooldown: m_cooldown times a value within plus or minus
    /// m_cooldownRandom. For example, 10 s with 0.1 gives between -1 and +1 s.
    /// </summary>
    private float m_extraCooldown;
    /// <summary>
    /// Sent to clients in 5 bits (0 to 31) so they can rebuild m_respawnRate themselves.
    /// </summary>
    private int m_extraPlayerCount;
    private float m_respawnRate = 1.0f;
    /// <summary>
    /// Raw flag. IsSpawning also needs m_spawningInstance to exist, so a destroyed instance ends
    /// the spawning state as callers see it.
    /// </summary>
    private bool m_isSpawning;

    /// <summary>
    /// One of the three State constants. It must stay below 4 because OnSerialize packs it in 2
    /// bits.
    /// </summary>
    private int m_currentState;

    private AgentSpawnerSystem m_system;
    /// <summary>
    /// Agent currently being spawned or despawned; null when the spawner is idle.
    /// </summary>
    private GameObject m_spawningInstance;

    private Routine m_spawnRoutine;
    private Routine m_openRoutine;
    private Routine m_despawnRoutine;
    private RoutineRun m_despawnPlacementRoutine;
    /// <summary>
    /// Cached WaitForSeconds for the spawn delay. UpdateSpawnRate rebuilds it only when the respawn
    /// rate changes.
    /// </summary>
    private YieldInstruction m_spawnRoutineYield;
    private const int StateClosed = 0;
    private const int StateRunning = 1;
    private const int StateOpened = 2;

    public Transform SpawnLocation => m_spawnLocation;
    public SpawnType SpawnType => m_spawnType;
    
    /// <summary>
    /// Strict comparison: with a Cooldown of 10, the spawner becomes ready only once more than 10 s
    /// have passed since m_lastSpawn.
    /// </summary>
    [Display] public bool IsReady => !IsSpawning && Time.time - m_lastSpawn > Cooldown;
    [Display] public bool IsSpawning => m_isSpawning && m_spawningInstance != null;
    [Display] public float RespawnRateMultiplier => m_respawnRate;
    /// <summary>
    /// A higher respawn rate shortens both timers. For example, m_spawnTime 10 at rate 2 gives 5 s,
    /// and m_cooldown 10 at rate 2 with an extra cooldown of -0.5 gives 4.5 s.
    /// </summary>
    public float SpawnTime => m_spawnTime / RespawnRateMultiplier;
    public float Cooldown => m_cooldown / RespawnRateMultiplier + m_extraCooldown;
    public ArrayReader<GameObject> PreferredPrefabs => m_preferredPrefabs;

    [Display]
    public float SpawnProgress
    {
        get
        {
            if (!isActiveAndEnabled || !IsSpawning)
            {
                return 0.0f;
            }

            return Mathf.Clamp01((Time.time - m_lastSpawn) / SpawnTime);
        }
    }

    [Display]
    public float CooldownProgress
    {
        get
        {
            if (!isActiveAndEnabled || IsSpawning)
            {
                return 0.0f;
            }

            return Mathf.Clamp01((Time.time - m_lastSpawn) / Cooldown);
        }
    }

    /// <summary>
    /// Combined value: the cooldown fraction while idle, and the spawn fraction while spawning.
    /// </summary>
    public float Progress
    {
        get
        {
            if (!isActiveAndEnabled)
            {
                return 0.0f;
            }

            if (!IsSpawning)
            {
                return Mathf.Clamp01((Time.time - m_lastSpawn) / Cooldown);
            }

            return Mathf.Clamp01((Time.time - m_lastSpawn) / SpawnTime);
        }
        // Inverse of the getter: it backdates m_lastSpawn so the getter returns the given value.
        // For example, 0.5 with a Cooldown of 10 sets m_lastSpawn to 5 s ago.
        set => m_lastSpawn = Time.time - (IsSpawning ? SpawnTime : Cooldown) * Mathf.Clamp01(value);
    }

    private void Awake()
    {
        m_extraPlayerCount = GameSettingsExtensions.ExtraPlayerCount;
        m_system = GetComponentInParent<AgentSpawnerSystem>();

        // Each routine is paired with its callback. The spawn routine gets its wait at every
        // Restart, the open and despawn routines wait m_openTime and m_despawnTime, and the
        // placement routine steps OnDespawnPlacement until it returns YieldBreak.
        m_spawnRoutine = new(this, OnSpawn, null);
        m_openRoutine = new(this, OnOpen, new WaitForSeconds(m_openTime));
        m_despawnRoutine = new(this, OnDespawn, new WaitForSeconds(m_despawnTime));
        m_despawnPlacementRoutine = new(this, OnDespawnPlacement);
        // Built with the initial rate of 1. UpdateSpawnRate replaces it once the settings give
        // another rate.
        m_spawnRoutineYield = new WaitForSeconds(SpawnTime);
    }

    private void OnEnable()
    {
        // The initial state is applied without effects, so no open or close effect plays on
        // enable.
        SetState(m_initialStateOpen ? StateOpened : StateClosed, false);

        if (NetworkServer.active)
        {
            // If the flag is still set from before a disable, the timer is backdated by a full
            // Cooldown so the spawner is ready almost at once; otherwise a full cooldown starts
            // now.
            m_lastSpawn = Time.time - (m_isSpawning ? Cooldown : 0.0f);
            m_isSpawning = false;

            m_extraCooldown = m_cooldown * UnityEngine.Random.Range(-m_cooldownRandom, +m_cooldownRandom);
            if (m_system != null)
            {
                m_system.Register(this);
            }
        }
    }

    private void OnDisable()
    {
        if (NetworkServer.active)
        {
            // A half-spawned agent is destroyed here. m_isSpawning stays set, which is what
            // OnEnable checks when backdating the timer.
            if (m_spawningInstance != null)
            {
                Destroy(m_spawningInstance);
            }

            if (m_system != null)
            {
                m_system.Unregister(this);
            }
        }
        // Runs on clients too, closing the point with effects.
        SetState(StateClosed, true);
    }

    public bool Despawn(GameObject agent)
    {
        // Refuses while a spawn or another despawn is already using m_spawningInstance.
        if (isActiveAndEnabled && !IsSpawning)
        {
            SetState(StateClosed, true);

            // The spawner takes over the agent: OnDespawnPlacement moves it onto the spawn
            // location, and OnDespawn destroys it.
            m_spawningInstance = agent;
            m_isSpawning = true;
            m_despawnRoutine.Restart();
            m_despawnPlacementRoutine.Restart();

            SetDirtyBit(uint.MaxValue);
            return true;
        }

        return false;
    }

    public bool TrySpawn(GameObject prefab, out GameObject instance)
    {
        // All three must hold: the agent limit is not reached, the spawner is ready, and the spawn
        // capsule is free.
        if (Agent.TotalCount < Agent.MaxCount && IsReady && TryGetSpawnLocation(out var point))
        {
            if (m_parentAgent)
            {
                m_spawningInstance = Instantiate(prefab, point.Position, point.Orientation, m_spawnLocation);
            }
            else
            {
                m_spawningInstance = Instantiate(prefab, point.Position, point.Orientation);
            }
            
            
            // Kept inactive until OnSpawn, so the caller gets the instance before it becomes
            // active.
            m_spawningInstance.SetActive(false);

            instance = m_spawningInstance;

            // Called before Restart so the yield passed in matches the current respawn rate.
            UpdateSpawnRate();

            m_spawnRoutine.Restart(null, m_spawnRoutineYield);
            m_isSpawning = true;

            SetState(StateRunning, true);

            // The spawn timer starts here; OnOpen restarts it for the cooldown.
            m_lastSpawn = Time.time;
            m_extraCooldown = m_cooldown * UnityEngine.Random.Range(-m_cooldownRandom, +m_cooldownRandom);

            SetDirtyBit(uint.MaxValue);

            return true;
        }

        instance = null;
        return false;
    }

    [Button]
    private void DebugSpawn()
    {
        TrySpawn(m_preferredPrefabs[UnityEngine.Random.Range(0, m_preferredPrefabs.Length)], out _);
    }

    private void UpdateSpawnRate()
    {
        var extraPlayerCount = GameSettingsExtensions.ExtraPlayerCount;
        var respawnRate = GameSettingsExtensions.GetRespawnRate(GameSettings.Current, extraPlayerCount);

        if (m_respawnRate != respawnRate)
        {
            m_extraPlayerCount = extraPlayerCount;
            m_respawnRate = respawnRate;
            m_spawnRoutineYield = new WaitForSeconds(SpawnTime);
        }
    }

    /// <summary>
    /// Tests a vertical capsule of radius 0.35, from the spawn point to 1.7 m above it, against
    /// agents only and ignoring triggers. True means no agent overlaps it. location is filled from
    /// the spawn transform either way.
    /// </summary>
    private bool TryGetSpawnLocation(out QTransform location)
    {
        location = m_spawnLocation;
        var radius = 0.35f;
        return !Physics.CheckCapsule(m_spawnLocation.position,
            m_spawnLocation.position + (Vector3.up * 1.7f), radius,
            Layers.MaskAgent, QueryTriggerInteraction.Ignore);
    }

    private void OnSpawn()
    {
        if (m_spawningInstance != null)
        {
            ValidateTransform(m_spawningInstance, "OnSpawn");

            // The instance is placed on the current spawn transform and reset to unit scale before
            // it becomes active.
            m_spawningInstance.transform.SetPositionAndRotation(m_spawnLocation.position, m_spawnLocation.rotation);
            ValidateTransform(m_spawningInstance, "OnSpawn.SetPositionAndRotation");

            m_spawningInstance.transform.localScale = Vector3.one;
            ValidateTransform(m_spawningInstance, "OnSpawn.localScale");

            m_spawningInstance.SetActive(true);
            ValidateTransform(m_spawningInstance, "OnSpawn.SetActive");

            if (m_spawningInstance.TryGetComponent<SpawnBehaviour>(out var behaviour))
            {
                behaviour.OnSpawning(this);
                ValidateTransform(m_spawningInstance, "OnSpawn.OnSpawning");
            }

            // The point opens with the agent already active; the open routine then releases the
            // agent after m_openTime.
            SetState(StateOpened, true);
            ValidateTransform(m_spawningInstance, "OnSpawn.SetState");
            UpdateSpawnRate();

            SetDirtyBit(uint.MaxValue);

            m_openRoutine.Restart();
            ValidateTransform(m_spawningInstance, "OnSpawn.Restart");
        }
    }

    private void OnOpen()
    {
        if (m_spawningInstance != null)
        {
            ValidateTransform(m_spawningInstance, "OnOpen");
            
            // Detached from the spawn location, which matters when m_parentAgent parented it.
            m_spawningInstance.transform.SetParent(null);
            ValidateTransform(m_spawningInstance, "OnOpen.SetParent");

            m_spawningInstance.transform.localScale = Vector3.one;
            ValidateTransform(m_spawningInstance, "OnOpen.localScale");

            if (m_spawningInstance.TryGetComponent<SpawnBehaviour>(out var behaviour))
            {
                behaviour.OnSpawned(this);
                ValidateTransform(m_spawningInstance, "OnOpen.OnSpawned");
            }

            m_spawningInstance = null;
            m_isSpawning = false;

            // The cooldown counts from release, not from TrySpawn, so a full cycle takes roughly
            // SpawnTime plus m_openTime plus Cooldown.
            m_lastSpawn = Time.time;
            UpdateSpawnRate();

            SetDirtyBit(uint.MaxValue);
        }
    }

    private void OnDespawn()
    {
        if (m_spawningInstance != null)
        {
            // m_lastSpawn is left untouched, so a despawn does not restart the cooldown.
            Destroy(m_spawningInstance);
            m_spawningInstance = null;
            m_isSpawning = false;
            
            SetState(StateOpened, true);

            SetDirtyBit(uint.MaxValue);
        }
    }

    #region Debug
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static void ValidateTransform(GameObject gameObj, string sectionName)
    {
    }

    private static bool IsNaNInf(Vector3 value)
    {
        return IsNaNInf(value.x) || IsNaNInf(value.y) || IsNaNInf(value.z);
    }

    private static bool IsNaNInf(Quaternion value)
    {
        return IsNaNInf(value.x) || IsNaNInf(value.y) || IsNaNInf(value.z) || IsNaNInf(value.w);
    }

    private static bool IsNaNInf(float value)
    {
        return float.IsInfinity(value) || float.IsNaN(value);
    }
    #endregion

    /// <summary>
    /// Each step moves the agent toward the spawn location at m_moveTowardsSpeed and turns it at
    /// m_rotateTowardsSpeed, both scaled by frame time; for example, 2 m/s at 60 fps is about 0.033
    /// m per step. It stops once HasStarted is false or the agent is gone.
    /// </summary>
    private object OnDespawnPlacement()
    {
        if (m_despawnRoutine.HasStarted && m_spawningInstance != null)
        {
            m_spawningInstance.transform.position = Vector3.MoveTowards(
                m_spawningInstance.transform.position,
                SpawnLocation.transform.position,
                m_moveTowardsSpeed * Time.deltaTime);

            m_spawningInstance.transform.rotation = Quaternion.RotateTowards(
                m_spawningInstance.transform.rotation,
                SpawnLocation.transform.rotation,
                m_rotateTowardsSpeed * Time.deltaTime);

            return null;
        }
        return RoutineRun.YieldBreak;
    }

    /// <summary>
    /// The opened set is active only in StateOpened, and the closed set in both StateClosed and
    /// StateRunning. Effect objects follow the same split only when playEffects is true; otherwise
    /// all of them are switched off.
    /// </summary>
    private void SetState(int state, bool playEffects)
    {
        m_currentState = state;
        m_animator.SetInteger(AnimatorHash.State, state);

        bool isOpen = state == StateOpened;

        foreach (var gameObj in m_opened)
        {
            gameObj.SetActive(isOpen);
        }

        foreach (var gameObj in m_closed)
        {
            gameObj.SetActive(!isOpen);
        }

        foreach (var gameObj in m_openEffects)
        {
            gameObj.SetActive(playEffects && isOpen);
        }

        foreach (var gameObj in m_closeEffects)
        {
            gameObj.SetActive(playEffects && !isOpen);
        }
    }

    /// <summary>
    /// Order must match OnDeserialize: elapsed time and extra cooldown as halves, then one byte
    /// holding the flag (1 bit), the state (2 bits) and the extra player count (5 bits). Elapsed
    /// time is sent instead of m_lastSpawn so the reader can rebuild it against its own Time.time.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        SmallBitFieldBuffer bits = default;
        bits.Write(m_isSpawning);
        bits.WriteChecked(m_currentState, 2);
        bits.WriteChecked(m_extraPlayerCount, 5);

        writer.WriteHalf(Time.time - m_lastSpawn);
        writer.WriteHalf(m_extraCooldown);
        writer.WriteByte((byte)bits.BitField.Bits);

        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        m_lastSpawn = Time.time - reader.ReadHalf();
        m_extraCooldown = reader.ReadHalf();

        SmallBitFieldBuffer bits = new SmallBitFieldBuffer((ulong)reader.ReadByte());
        m_isSpawning = bits.Read();
        m_currentState = bits.Read(2);
        m_extraPlayerCount = bits.Read(5);
        // The rate is derived locally from the player count rather than sent.
        m_respawnRate = GameSettingsExtensions.GetRespawnRate(GameSettings.Current, m_extraPlayerCount);

        // Effects play only for updates after the first.
        SetState(m_currentState, !initialState);
    }

    void IPersistentBehaviourBase<DataAgentSpawner>.Save(DataAgentSpawner data)
    {
        data.SpawnedInstance = PersistenceExtensions.SaveReference(m_spawningInstance);
        data.LastSpawnElapsed = Time.time - m_lastSpawn;
        data.ExtraCooldown = m_extraCooldown;
        // Only whether the point was open is kept; closed and running both load as not opening.
        data.IsOpening = m_currentState == StateOpened;
    }

    void IPersistentBehaviourLateLoad<DataAgentSpawner>.LateLoad(DataAgentSpawner data)
    {
        m_spawningInstance = PersistenceExtensions.LoadReference(data.SpawnedInstance);
        m_extraCooldown = data.ExtraCooldown;
        m_lastSpawn = Time.time - data.LastSpawnElapsed;

        if (m_spawningInstance != null)
        {
            if (m_parentAgent)
            {
                m_spawningInstance.transform.SetParent(m_spawnLocation);
            }

            m_spawningInstance.transform.SetPositionAndRotation(m_spawnLocation.position, m_spawnLocation.rotation);

            UpdateSpawnRate();
            // Opening agents resume after 0.2 s. Otherwise the remaining spawn time is kept, with
            // 0.2 s as a floor: a SpawnTime of 10 with 7 s elapsed gives 3 s, and 12 s elapsed
            // gives 0.2 s.
            var time = data.IsOpening ? 0.2f
                : Mathf.Max(0.2f, SpawnTime - (Time.time - m_lastSpawn));

            m_spawningInstance.SetActive(false);

            // A one-off WaitForSeconds carries this remaining time instead of the cached
            // full-length yield.
            m_spawnRoutine.Restart(null, new WaitForSeconds(time));
            m_isSpawning = true;

            SetState(StateRunning, true);
        }
        else
        {
            SetState(StateOpened, true);
        }
    }
}
