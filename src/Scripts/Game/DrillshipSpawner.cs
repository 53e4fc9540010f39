/*
 * Schedules, spawns and retires AI-crewed drillships at landing sites on the configured nodes, and
 * does this only on the server. m_spawns holds ascending due times in seconds since the last
 * eruption. InitSpawns fills it once per eruption cycle. Update uses up one due entry per check
 * through Spawn and FindLandingSite, and PlanRecycle adds a follow-up time for each new drillship.
 * m_lastUse keeps each landing site resting for LandingSiteReuseProtection after it was last seen
 * occupied. The eruption state clears the schedule, and leaving that state destroys every tracked
 * drillship.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;
using UnityObject = UnityEngine.Object;
using UnityDebug = UnityEngine.Debug;

[RequireComponent(typeof(PersistentSceneObject))]
public partial class DrillshipSpawner : MonoBehaviour, IPersistentBehaviourLateLoad<DataDrillshipSpawner>
{
    public partial struct InstanceInfo
    {
        /// <summary>
        /// MissionTime stays null when the drillship has no DrillshipMissionInfo. SpawnTime is the
        /// seconds since eruption at spawn or at load.
        /// </summary>
        public GUID             AssetId;
        public TrainWagons      Drillship;
        public DrillshipMissionInfo MissionTime;
        public float            SpawnTime;

        public InstanceInfo(TrainWagons drillship, GUID assetId, float spawnTime)
        {
            AssetId        = assetId;
            Drillship      = drillship;
            drillship.TryGetComponentSafe(out MissionTime);
            SpawnTime      = spawnTime;
        }

        /// <summary>
        /// Used when restoring from a save, where the source prefab is not known, so AssetId keeps
        /// its default value.
        /// </summary>
        public InstanceInfo(TrainWagons drillship, float spawnTime) : this(drillship, default, spawnTime) { }
    }

    [Serializable]
    public struct DrillshipInfo
    {
        [NotNull]
        public GameObject   Prefab;
        /// <summary>
        /// Optional; when set, Spawn loads its data onto the new instance.
        /// </summary>
        public SaveAsset    SaveFile;
        public float        Weight;
        [NonSerialized]
        public GUID         AssetId;
    }

    [DisplayPlay(101)] public bool HasSpawns => m_hasSpawns;
    public ListReader<InstanceInfo> Instances => m_drillships;

    [NotNull, Tooltip("Nodes where drillships will be spawned")]
    public CellNode[] SpawnNodes = EmptyArray<CellNode>.Value;
    [Tooltip("Minimum delay in seconds before drillships spawn")]
    public float SpawnMinDelay = 60;
    [Tooltip("Maximum delay in seconds before drillships spawn")]
    public float SpawnMaxDelay = 120;
    [Tooltip("Minimum number of drillships spawned")]
    public int MinCount = 1;
    [Tooltip("Maximum number of drillships spawned")]
    public int MaxCount = 1;
    [Tooltip("Maximum number of drillships per node")]
    public int MaxCountPerNode = 1;
    [Tooltip("Minimum time before eruption to spawn anything")]
    public float RequiredSpawnTime = 180;
    [Tooltip("Spawner sleep time, before it starts spawning")]
    public float SleepTime = 0;
    [Tooltip("Spawner group, spawner tries spawn different drillship within the group")]
    public DrillshipSpawnerGroup Group;
    [Tooltip("Recycle drillship after it's mission timer expires and this time passes")]
    public float MissionRecycleTime = 100;
    [Tooltip("Time after which the landing site can be reused for another drillship")]
    public float LandingSiteReuseProtection = 60;
    [Tooltip("Drillships spawned")]
    public DrillshipInfo[] Drillships = EmptyArray<DrillshipInfo>.Value;

    /// <summary>
    /// Due times in seconds since eruption, kept in ascending order by Sort and InsertSorted.
    /// </summary>
    private List<float> m_spawns = new List<float>();
    private List<InstanceInfo> m_drillships = new List<InstanceInfo>();

    /// <summary>
    /// Landing site mapped to the last time since eruption at which one of this spawner's
    /// drillships was seen on it.
    /// </summary>
    private Dictionary<LandingSite, float> m_lastUse = new Dictionary<LandingSite, float>();

    private const int m_spawnFrameDelay = 100;
    /// <summary>
    /// Static, so the 100-frame gap between spawns applies across all spawners together.
    /// </summary>
    static int m_lastSpawnFrame;

    private bool m_hasSpawns;
    /// <summary>
    /// Per-spawner frame counter that limits the main spawn check to one in about 61 frames.
    /// </summary>
    private int m_frameDelay;
    private Predicate<InstanceInfo> m_isNullOrNotOwned;
    private Action<Island> m_stateChanged;

    /// <summary>
    /// The same delegate instances are reused for RemoveAll and for subscribing and unsubscribing
    /// StateChanged.
    /// </summary>
    public DrillshipSpawner()
    {
        m_isNullOrNotOwned = IsNullOrNotOwned;
        m_stateChanged = OnStateChanged;
    }

    // From IPersistentBehaviourBase
    void IPersistentBehaviourBase<DataDrillshipSpawner>.Save(DataDrillshipSpawner data)
    {
        data.SleepTime   = SleepTime;
        data.HasSpawns   = m_hasSpawns;
        data.Spawns      = m_spawns.ToArray();
        data.Drillships  = m_drillships.Select(s => s.Drillship.SaveReference()).ToArray();
        data.LastUseSites = m_lastUse.Select(s => new DataDrillshipSpawner.LastUse() { LandingSite = s.Key.SaveReference(), LastUseTime = s.Value }).ToArray();
    }

    // From IPersistentBehaviourLateLoad
    void IPersistentBehaviourLateLoad<DataDrillshipSpawner>.LateLoad(DataDrillshipSpawner data)
    {
        SleepTime = data.SleepTime;
        m_hasSpawns = data.HasSpawns;
        m_spawns.Clear();
        // Sorting restores the ascending order that Update and PlanRecycle rely on.
        m_spawns.AddRangeFast(data.Spawns.OrEmpty());
        m_spawns.Sort();
        // Drillships already tracked are destroyed first, so loading never leaves two copies.
        foreach (var item in m_drillships)
        {
            if (item.Drillship != null)
                UnityObject.Destroy(item.Drillship.gameObject);
        }

        m_drillships.Clear();
        if (data.Drillships != null)
        {
            // Loaded drillships get the load time as their spawn time.
            float time = Island.Current.TimeSinceEruption;
            foreach (var it in data.Drillships)
            {
                // A saved reference to a train this spawner already tracks is skipped.
                if (it.TryLoadReference(out TrainWagons wagons))
                    if (HasDrillshipInstance(wagons.Train) == false)
                        m_drillships.Add(new (wagons, time));
            }
        }

        m_lastUse.Clear();
        if (data.LastUseSites != null)
        {
            foreach (var site in data.LastUseSites)
            {
                var landing = site.LandingSite.LoadReference<LandingSite>();
                if (landing != null)
                    m_lastUse[landing] = site.LastUseTime;
            }
        }

        // This could lead to nothing scheduled at all
        if (m_hasSpawns && m_spawns.Count == 0)
        {
            foreach (var it in m_drillships)
                PlanRecycle(it.MissionTime, Island.Current.TimeSinceEruption);
        }
    }

    void Awake()
    {
        // GUIDs must be cached because of persistence loading order 
        for (int i = 0; i < Drillships.Length; i++)
        {
            // Taking a ref writes AssetId into the array element rather than into a copy of the
            // struct.
            ref var drillship = ref Drillships[i];
            drillship.AssetId = Drillships[i].Prefab.TryGetComponent(out ExposedPrefab exposedPrefab) ? exposedPrefab.AssetId : new GUID();
        }
    }

    void OnEnable()
    {
        Island.StateChanged += m_stateChanged;
    }

    void OnDisable()
    {
        Island.StateChanged -= m_stateChanged;

        if (NetworkServer.active == false)
            return;

        // skip when quitting the game or when scene unloads
        if (gameObject.scene.isLoaded == false || IslandCogShutdown.Instance == null)
            return;

        foreach (var instance in m_drillships)
        {
            var drillship = instance.Drillship;
            // Reads as drillship == null, so destroyed drillships are skipped.
            if (drillship != null == false)
                continue;
            
            if (drillship.Crew != null)
                IslandCogShutdown.Instance.ShutdownDrillship(drillship);

            // drillship is not recycled or despawned, so transfer the remaining time
            if (instance.MissionTime != null)
                instance.MissionTime.RemainingTime = Random.Range(0, 30);
        }
    }

    void Update()
    {
        if (NetworkServer.active == false)
        {
            return;
        }

        // The sleep countdown is saved, so the remaining sleep carries over a load.
        if (SleepTime > 0f)
        {
            SleepTime -= Time.deltaTime;
            return;
        }

        // During an eruption the schedule and site history are dropped, and m_hasSpawns is reset,
        // so the next cycle builds a fresh schedule.
        if (Island.CurrentState == Island.Current.EruptionState)
        {
            // Let old drillships fade, as it's possible they are not
            // eruption immune

            m_spawns.Clear();
            m_lastUse.Clear();
            m_hasSpawns = false;

            foreach (var pair in m_drillships)
            {
                // once the player deliveres the drillship, it won't be destroyed, so check it manually
                if (pair.Drillship != null && pair.Drillship.isActiveAndEnabled == false)
                    DestroyWithCrew(pair);
            }
        }
        else if (m_hasSpawns == false)
        {
            // The int Random.Range excludes its maximum, so +1 makes MaxCount possible. MinCount 1
            // and MaxCount 3 give 1, 2 or 3 entries.
            InitSpawns(Random.Range(MinCount, MaxCount + 1));
            m_hasSpawns = true;
        }

        // m_frameDelay passes when it reaches 60 and is reset to 0 below. While the global frame
        // gap blocks, it keeps counting and passes as soon as the gap allows.
        if (DevSettings.Instance.DisableDrillshipSpawner || m_frameDelay++ < 60 || Time.frameCount - m_lastSpawnFrame < m_spawnFrameDelay)
            return;

        m_frameDelay = 0;
        // Drillships that are destroyed, crewless or no longer AI-owned stop counting toward
        // MaxCount and no longer refresh landing-site use.
        m_drillships.RemoveAll(m_isNullOrNotOwned);
        float timeSinceEruption = Island.Current.TimeSinceEruption;
        foreach (var drillship in m_drillships)
        {
            // Refreshing the time on every check measures the reuse protection from the last
            // moment a site was seen occupied.
            if (drillship.Drillship.Train.Location != null)
                m_lastUse[drillship.Drillship.Train.Location] = timeSinceEruption;
        }

        // Nothing spawns when the eruption is closer than RequiredSpawnTime or when MaxCount
        // drillships already exist.
        if (Island.Current.TimeToEruption > RequiredSpawnTime && m_drillships.Count < MaxCount)
        {
            // Scanning from the end picks the latest entry that is already due.
            for (int i = m_spawns.Count - 1; i >= 0; i--)
            {
                if (timeSinceEruption > m_spawns[i])
                {
                    int index = GetPrefabIndex(Random.value);
                    var info = Drillships[index];
                    var drillship = Spawn(info.Prefab, info.SaveFile, timeSinceEruption);
                    if (drillship != null)
                    {
                        m_lastSpawnFrame = Time.frameCount;
                        m_spawns.RemoveAt(i);
                        var instance = new InstanceInfo(drillship, info.AssetId, timeSinceEruption);
                        m_drillships.Add(instance);
                        // Each spawned drillship queues the time of the next spawn.
                        PlanRecycle(instance.MissionTime, timeSinceEruption);
                    }
                    // At most one spawn is tried per check. If no landing site is free, the due
                    // entry stays and is retried later.
                    break;
                }
            }
        }

        while (m_drillships.Count > MaxCount)
        {
            // This should not happen now, but keep as a safeguard
            UnityDebug.LogError($"There's more drillships than MaxCount, report this error and STR if possible");
            // Pop removes the most recently added instance.
            DestroyWithCrew(m_drillships.Pop());
        }
    }

    void PlanRecycle(DrillshipMissionInfo missionTime, float sinceEruption)
    {
        // Without mission info, 60 seconds is assumed. For example, at 200 s since eruption with
        // 300 s left, a MissionRecycleTime of 100 and delays of 60 to 120, the next spawn is due
        // at 660 to 720.
        var mission = missionTime != null ? missionTime.RemainingTime : 60;
        float time = sinceEruption + mission + MissionRecycleTime + Random.Range(SpawnMinDelay, SpawnMaxDelay);
        m_spawns.InsertSorted(time);
    }

    void OnStateChanged(Island obj)
    {
        // Runs on the transition out of the eruption state and removes every drillship from the
        // previous cycle.
        if (obj.PreviousState == obj.EruptionState)
        {
            foreach (var pair in m_drillships)
                DestroyWithCrew(pair);

            m_drillships.Clear();
        }
    }

    void DestroyWithCrew(InstanceInfo info)
    {
        if (info.Drillship != null)
        {
            var crew = info.Drillship.Crew;
            // Only AI-owned crew are destroyed, and removing from the end keeps the remaining
            // indices valid.
            if (crew != null && crew.IsAiOwned)
                for (int i = crew.Crew.Count - 1; i >= 0; i--)
                    UnityObject.Destroy(crew.RemoveCrewAt(i).gameObject);

            UnityObject.Destroy(info.Drillship.gameObject);
        }
    }

    bool IsNullOrNotOwned(InstanceInfo info)
    {
        // Used with RemoveAll to drop entries that no longer count as live AI drillships.
        return info.Drillship == null || info.Drillship.Crew == null || info.Drillship.Crew.IsAiOwned == false;
    }

    TrainWagons Spawn(GameObject prefab, SaveAsset saveFile, float timeSinceEruption)
    {
        var spawnSite = FindLandingSite(timeSinceEruption);

        if (spawnSite != null)
        {
            var spawned = Instantiate(prefab);

            if (saveFile != null)
            {
                // SaveFile data is cast to DataGameObject and applied to the fresh instance before
                // it is placed.
                var data = (DataGameObject)saveFile.Data;
                spawned.LoadStandalone(data);
            }

            var wagons = spawned.GetComponent<TrainWagons>();
            // The drillship is placed on the chosen site on the surface and its crew is claimed by
            // the cogs, which makes it AI-owned.
            wagons.Train.Teleport(spawnSite, TrainState.Surface);
            wagons.Crew.ClaimByCogs();

            return wagons;
        }

        return null;
    }

    /// <summary>
    /// Static scratch list that all spawners reuse.
    /// </summary>
    static List<LandingSite> m_tmpSites = new List<LandingSite>(16);

    LandingSite FindLandingSite(float timeSinceEruption)
    {
        m_tmpSites.Clear();
        foreach (var node in SpawnNodes)
        {
            // start marks where this node's candidates begin, so they can be dropped as a group.
            int start = m_tmpSites.Count;
            int numDrillships = 0;

            foreach (var site in node.LandingSites)
            {
                // Only this spawner's drillships count toward the per-node limit. Sites holding
                // any other train are skipped.
                if (site.Train != null && HasDrillshipInstance(site.Train))
                    numDrillships++;
                else if (site.Train == null && CanUseLandingSite(site, timeSinceEruption))
                    m_tmpSites.Add(site);
            }

            // A node that already has MaxCountPerNode of this spawner's drillships offers none of
            // its free sites. With a limit of 1, a node with one owned drillship on three sites
            // contributes nothing.
            if (numDrillships >= MaxCountPerNode)
            {
                while (m_tmpSites.Count > start)
                    m_tmpSites.Pop();
            }
        }

        if (m_tmpSites.Count > 0)
            return m_tmpSites[Random.Range(0, m_tmpSites.Count)];

        return null;
    }

    [DisplayPlay(112)] protected Dictionary<LandingSite, Train> ActiveDrillships => m_drillships.ToDictionary(s => s.Drillship.Train.Location, s => s.Drillship.Train);
    /// <summary>
    /// Seconds of protection left per site, which turn negative once the protection has expired.
    /// </summary>
    [DisplayPlay(115)] protected Dictionary<LandingSite, float> LandingSiteProtection => m_lastUse.ToDictionary(s => s.Key, s => s.Value + LandingSiteReuseProtection - Island.Current.TimeSinceEruption);
    [DisplayPlay(118)] protected ListReader<float> UpcomingSpawns => m_spawns;

    bool CanUseLandingSite(LandingSite landingSite, float timeSinceEruption)
    {
        // A site that was never used is always allowed. Last used at 300 with 60 s of protection,
        // it becomes usable after 360.
        return m_lastUse.TryGetValue(landingSite, out float lastUse) == false || timeSinceEruption > lastUse + LandingSiteReuseProtection;
    }

    void InitSpawns(int count)
    {
        // Initial due times lie between SpawnMinDelay and SpawnMaxDelay seconds after the
        // eruption.
        for (int i = 0; i < count; i++)
            m_spawns.Add(Random.Range(SpawnMinDelay, SpawnMaxDelay));

        m_spawns.Sort();
    }

    [Button(ButtonFlags.EditMode)]
    protected void SpawnSoon()
    {
        // Shifts every entry by the same amount so the earliest falls 5 s from now. With the first
        // entry at 100 and now at 40, all entries move back 55.
        float delay = m_spawns[0] - Island.Current.TimeSinceEruption;
        if (delay > 0)
        {
            float timeDiff = delay - 5;
            for (int i = 0; i < m_spawns.Count; i++)
                m_spawns[i] -= timeDiff;
        }
    }

    int GetDrillshipIndex(GUID assetId) 
    {
        // Returns the first match, or -1 when no prefab has this id.
        for (int i = 0; i < Drillships.Length; i++)
            if (Drillships[i].AssetId == assetId)
                return i;

        return -1;
    }

    bool HasDrillshipInstance(Train drillship)
    {
        foreach (var instance in m_drillships)
            if (instance.Drillship != null && instance.Drillship.Train == drillship)
                return true;

        return false;
    }

    /// <summary>
    /// counts is indexed like this spawner's Drillships, and instances from the given spawner whose
    /// id is unknown are ignored.
    /// </summary>
    void AddDrillshipCounts(Span<int> counts, DrillshipSpawner spawner)
    {
        foreach (var drillship in spawner.Instances)
        {
            int index = GetDrillshipIndex(drillship.AssetId);
            if (index >= 0)
                counts[index]++;
        }
    }
}
