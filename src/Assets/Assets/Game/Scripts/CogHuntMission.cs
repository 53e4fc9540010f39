/*
 * Runs a COG hunt near the player drillship. StartMission checks that the player's landing site
 * lies within the mission locations, then places a structure at a military structure location and
 * a drillship at a landing site, each chosen either closest to the player or at random, and points
 * the standalone crew at the player's site. The mission ends when the main objective is gone: the
 * structure's death event, or Update polling the drillship. Pause packs the objectives and Resume
 * redeploys them. Global state changes and the save/load hooks keep the references, the
 * last-picked prefab indices and the crew locations consistent.
 */
using System;
using Rock.Mathematics;
using UnityEngine;
using JetBrains.Annotations;

/// <summary>
/// A mission where the player has to destroy COG structures and drillships. Structures can optionally spawn with Standalone cogs.
/// </summary>
[RequireComponent(typeof(PersistentSceneObject))]
public class CogHuntMission : CogMission, IPersistentBehaviourLateLoad<CogHuntMission.Data>, IPersistentBehaviourBase<CogHuntMission.Data>,
    IPersistentBehaviourPostLoad, IDataProvider<CogMissionData>
{
    /// <summary>
    /// StartMission needs the player's landing site to lie inside one of these. All searches for
    /// structure locations and landing sites go through them.
    /// </summary>
    [SerializeField, Tooltip("Mission locations to choose from, the player drillship has to be on one of these for the hunt mission to work. The standalone cogs will spawn based on the player drillship is"),
     NotNull] private CogMissionLocation[] m_missionLocations = EmptyArray<CogMissionLocation>.Value;
    /// <summary>
    /// When this is empty, SetUpMission still succeeds without a drillship.
    /// </summary>
    [SerializeField, Tooltip("Drillship prefabs, can be left empty to start mission without drillship")] private CogDrillshipBrain[] m_drillships = EmptyArray<CogDrillshipBrain>.Value;
    [SerializeField, NotNull, Tooltip("Structure prefabs")] private Structure[] m_structures = EmptyArray<Structure>.Value;
    [SerializeField, Tooltip("Self-spawning unit groups")] private StandaloneCrewBrain m_standaloneCrewBrain = null;
    [SerializeField, Tooltip("Decides whether the objective of the mission are spawned closest to the player drillship(true) or randomly(false)")] private bool m_spawnClosest = true;
    /// <summary>
    /// Chooses the end condition. When true, Update polls the drillship. When false, the
    /// structure's death event is subscribed instead.
    /// </summary>
    [SerializeField, Tooltip("Make drillship the main objectective of the mission")] private bool m_isDrillshipMainObjective = false;
    /// <summary>
    /// Passed to TryFindClosestUnoccupiedLandingSite, so it only matters in closest mode and in
    /// ResumeMission.
    /// </summary>
    [SerializeField, Tooltip("The amount of seconds that is used for the check if a landing site is occupied.")] private float m_maxSiteOccupationTime;
    
    /// <summary>
    /// A value of -1 means nothing has been picked yet. These indices go to RandomItemExcept on the
    /// next pick and are saved with the mission.
    /// </summary>
    private int m_lastDrillshipIndex = -1;
    private int m_lastStructureIndex = -1;

    private Structure m_structure;
    private CogDrillshipBrain m_drillship;

    /// <summary>
    /// Only initialised and subscribed when the structure is the main objective. EndMission
    /// unsubscribes under the same condition.
    /// </summary>
    private EventCachedSubscriber<DeathEvent> m_structureDeath;
    /// <summary>
    /// Created once in Awake, so OnEnable and OnDisable add and remove the same instance.
    /// </summary>
    private GlobalGameState.ChangedDelegate m_globalStateChanged;

    public ReadOnlySpan<CogMissionLocation> MissionLocations => m_missionLocations;
    
    
    [Display(50)]
    public CogDrillshipBrain Drillship => m_drillship;

    /// <summary>
    /// A new CogMissionData is built on each read. Either member may be null.
    /// </summary>
    CogMissionData IDataProvider<CogMissionData>.Data => new CogMissionData(m_drillship, m_structure);
    
    [Display(61)]
    public Structure Structure => m_structure;
    public bool DrillshipIsMainObjective => m_isDrillshipMainObjective;
    /// <summary>
    /// True in exactly the three setups that InfoMessage warns about. For example, with one
    /// drillship, no structures and the drillship not the main objective, no death subscription is
    /// ever made and Update returns early, so no objective can end the mission.
    /// </summary>
    public bool IsEndless => m_drillships.Length == 0 && m_structures.Length == 0 && m_standaloneCrewBrain != null ||
                             (m_structures.Length == 0 && !m_isDrillshipMainObjective && m_drillships.Length != 0) ||
                             (m_drillships.Length == 0 && m_isDrillshipMainObjective && m_structures.Length != 0);
    [HelpBox(MessageType = HelpBoxMessageType.Info)]
    public string InfoMessage
    {
        // Tests the three endless setups in the same order as IsEndless, then names the main
        // objective. It returns null when nothing matches, for example when all arrays are empty
        // and there is no crew brain.
        get
        {
            if(m_drillships.Length == 0 && m_structures.Length == 0 && m_standaloneCrewBrain != null)
                return"This mission contains only standalone crew. The player will never be able to finish the hunt if this is set as the main mission.";
            if (m_structures.Length == 0 && !m_isDrillshipMainObjective && m_drillships.Length != 0)
                return"This mission has a drillship which is not the main objective, but does not have a structure. There will be a drillship present but the player will never be able to finish the hunt if this is set as the main mission";
            if (m_drillships.Length == 0 && m_isDrillshipMainObjective && m_structures.Length != 0)
                return "This mission has a structure which is not the main objective, but does not have a drillship. There will be a structure present but the player will never be able to finish the hunt if this is set as the main mission";
            if (m_isDrillshipMainObjective && m_drillships.Length != 0)
                return "The main objective of this mission is the drillship. Once it is killed this mission will end.";
            if (!m_isDrillshipMainObjective && m_structures.Length != 0)
                return "The main objective of this mission is the structure. Once it is killed this mission will end.";

            return null;
        }
    }
    
    
    private void Awake()
    {
        m_globalStateChanged = OnGlobalStateChanged;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        GlobalGameState.StateChanged += m_globalStateChanged;
    }

    protected override void OnDisable()
    {
        GlobalGameState.StateChanged -= m_globalStateChanged;
        base.OnDisable();
    }

    private void Update()
    {
        // Only runs when the drillship is the main objective and drillship prefabs exist. A
        // destroyed drillship or one no longer AI-owned ends the mission.
        if (!m_isDrillshipMainObjective || m_drillships.Length < 1)
            return;
        
        if (m_drillship == null || !m_drillship.IsAiOwned)
        {
            EndMission();
        }
    }

    /// <summary>
    /// Every out value is cleared first, so a failure leaves nothing half-set. The method fails at
    /// once if there is no player site or the site lies outside the mission locations.
    /// </summary>
    bool SetUpMission(out Structure structurePrefab, out StructureLocation structureLocation, out CogDrillshipBrain drillshipPrefab,
        out LandingSite site, out LandingSite selfSpawnUnitsSite)
    {
        structurePrefab = null;
        structureLocation = null;
        drillshipPrefab = null;
        site = null;
        selfSpawnUnitsSite = null;
        if (!TryGetPlayerLandingSite(out var playerSite) || !MissionLocations.IsWithingMissionLocations(playerSite))
            return false;

        // Standalone crew spawn at the player's site, not at the structure.
        selfSpawnUnitsSite = playerSite;
        if (m_spawnClosest)
        {
            Vector3 playerPos = playerSite.transform.position;
            if (m_structures.Length > 0 && MissionLocations.TryFindClosestStructureLocation(playerPos, TargetTags.Military, out structureLocation) && structureLocation != null)
            {
                structurePrefab = m_structures.RandomItemExcept(m_lastStructureIndex);
                // The pick is recorded even if the drillship search below fails and the method
                // returns false.
                m_structures.TryGetIndexOf(structurePrefab, out m_lastStructureIndex);
            }
            // Unlike the random branch, this search skips sites occupied within
            // m_maxSiteOccupationTime.
            if (m_drillships.Length > 0 && MissionLocations.TryFindClosestUnoccupiedLandingSite(playerPos, m_maxSiteOccupationTime, out site) && site != null)
            {
                drillshipPrefab = m_drillships.RandomItemExcept(m_lastDrillshipIndex);
                m_drillships.TryGetIndexOf(drillshipPrefab, out m_lastDrillshipIndex);
            }
        }
        else if (!m_spawnClosest)
        {
            if (m_structures.Length > 0 && MissionLocations.TryFindRandomStructureLocation( TargetTags.Military, out structureLocation))
            {
                structurePrefab = m_structures.RandomItemExcept(m_lastStructureIndex);
                m_structures.TryGetIndexOf(structurePrefab, out m_lastStructureIndex);
            }
            if (m_drillships.Length > 0 && MissionLocations.TryFindRandomLandingSite(out site))
            {
                drillshipPrefab = m_drillships.RandomItemExcept(m_lastDrillshipIndex);
                m_drillships.TryGetIndexOf(drillshipPrefab, out m_lastDrillshipIndex);
            }
        }

        // Each configured kind must have yielded a prefab. For example, with two structures and no
        // drillships, success depends only on structurePrefab. With one of each, a missing landing
        // site makes the whole start fail.
        return (m_structures.Length == 0 || structurePrefab != null) && (m_drillships.Length == 0 || drillshipPrefab != null);
    }

    protected override bool StartMission()
    {
        if (!SetUpMission(out Structure structurePrefab, out StructureLocation structureLocation, out CogDrillshipBrain drillshipPrefab, out LandingSite site, out var selfSpawnUnitsSite))
            return false;

        if (structurePrefab != null && structureLocation != null)
        {
            var globalStateStructure = structurePrefab;
            Transform structureLocationTransform = structureLocation.transform;
            // The structure is parented to its location transform and spawned at its pose.
            m_structure = Instantiate(globalStateStructure, structureLocationTransform.position, structureLocationTransform.rotation, structureLocationTransform);
            m_structure.SetLocation(structureLocation);

            if (!m_isDrillshipMainObjective)
            {
                // Only when the structure is the objective, matching Update, which handles the
                // drillship case.
                m_structureDeath.Init(OnStructureDeath);
                m_structureDeath.Subscribe(m_structure.gameObject);
            }

            if (m_structure.StandaloneCrewBrain != null)
            {
                // A structure may carry its own crew brain, which is pointed back at this mission.
                m_structure.StandaloneCrewBrain.MissionReference.Mission = this;
            }
        }

        if (drillshipPrefab != null && site != null)
        {
            var globalStateDrillship = drillshipPrefab;
            m_drillship = Instantiate(globalStateDrillship);
            m_drillship.MissionReference.Mission = this;
            // The crew is claimed by cogs before the train is teleported to the site in travel
            // state and surfaced.
            m_drillship.Train.Wagons.Crew.ClaimByCogs();
            m_drillship.Train.Teleport(site, TrainState.Travel, true);
            m_drillship.Surface();
        }
        
        if (m_standaloneCrewBrain != null)
        {
            m_standaloneCrewBrain.MissionReference.Mission = this;
            // Locations are assigned before enabling, so the first crew use the player's site.
            SetStandaloneCrewLocation(selfSpawnUnitsSite);
            m_standaloneCrewBrain.enabled = true;
        }

        return true;
    }

    /// <summary>
    /// Tears down every spawned part, then lets the base class finish. A structure whose main part
    /// already died is not packed again, only forgotten.
    /// </summary>
    public override void EndMission()
    {
        if (m_structure != null)
        {
            if (!m_structure.MainPartDead)
                m_structure.PackAndDestroy();
            
            m_structure = null;
        }

        if (m_drillship != null)
        {
            m_drillship.LeaveAndDespawn();
            m_drillship = null;
        }

        if (m_standaloneCrewBrain != null)
        {
            m_standaloneCrewBrain.SetNewState(StandaloneCrewBrain.State.Destroying);
            m_standaloneCrewBrain.enabled = false;
        }

        if (!m_isDrillshipMainObjective)
        {
            // Mirrors the condition under which StartMission subscribed.
            m_structureDeath.Unsubscribe();
        }

        base.EndMission();
    }

    /// <summary>
    /// Unlike EndMission, this keeps the references so ResumeMission can bring the same objects
    /// back. The base class calls it from OnDisable while running in a loaded scene.
    /// </summary>
    protected override void PauseMission()
    {
        if (m_structure != null)
            m_structure.Pack();
        if (m_drillship != null)
            m_drillship.Hide();
        if (m_standaloneCrewBrain != null)
        {
            m_standaloneCrewBrain.SetNewState(StandaloneCrewBrain.State.Despawning);
            m_standaloneCrewBrain.enabled = false;
        }
    }

    protected override bool ResumeMission()
    {
        var drillship = GlobalGameState.LastState.PlayerDrillship;
        // Resuming fails if the main objective reference was lost, or if there is no player
        // drillship or landing site.
        if (!m_isDrillshipMainObjective && m_structure == null && m_structures.Length != 0 ||
            (m_isDrillshipMainObjective && m_drillship == null) ||
            drillship == null || !TryGetPlayerLandingSite(out var playerSite))
            return false;

        // Redeploys only if the structure isn't already open.
        if (m_structure != null && m_structure.Animation.CurrentState != StructureState.Opened)
            m_structure.Deploy();
        if (m_standaloneCrewBrain != null)
        {
            m_standaloneCrewBrain.MissionReference.Mission = this;
            SetStandaloneCrewLocation(playerSite);
            m_standaloneCrewBrain.enabled = true;
        }
        if (m_drillship != null)
        {
            // A drillship below the surface is first moved to the unoccupied site closest to the
            // player. Surface is called in either case.
            if (!m_drillship.Train.IsOnSurface && GlobalGameState.LastState.PlayerDrillship != null && MissionLocations.TryFindClosestUnoccupiedLandingSite(playerSite.transform.position,m_maxSiteOccupationTime, out var site))
            {
                m_drillship.Train.Teleport(site, TrainState.Travel, true);
            }
            
            m_drillship.Surface();
        }

        return true;
    }

    private void OnStructureDeath(DeathEvent eventArgs)
    {
        EndMission();
    }
    
    /// <summary>
    /// Reads GetState rather than LastState, unlike TryGetPlayerLandingSite. Losing the player
    /// drillship ends the mission.
    /// </summary>
    private void OnGlobalStateChanged(in GlobalGameState state)
    {
        if (GlobalGameState.GetState().PlayerDrillship == null)
        {
            EndMission();
            return;
        }
        
        if (m_standaloneCrewBrain != null && TryGetPlayerLandingSite(out var site) && MissionLocations.IsWithingMissionLocations(site))
        {
            SetStandaloneCrewLocation(site);
            m_standaloneCrewBrain.DespawnCurrentCrew();
        }
    }

    /// <summary>
    /// Prefers the drillship's current location, then its closest landing site, then a lookup by
    /// travel position and level. It returns true whenever a player drillship exists, passing on
    /// whatever the last fallback yields.
    /// </summary>
    private bool TryGetPlayerLandingSite(out LandingSite landingSite)
    {
        landingSite = null;
        Train drillship = GlobalGameState.LastState.PlayerDrillship;
        if (drillship == null)
            return false;
        if (drillship.Location != null)
            landingSite = drillship.Location;
        else if (drillship.ClosestLandingSite != null)
            landingSite = drillship.ClosestLandingSite;
        else
            landingSite = LandingSite.Find(drillship.TravelPosition, drillship.TravelLevel);
        return true;
    }

    /// <summary>
    /// Callers check that m_standaloneCrewBrain is not null before calling.
    /// </summary>
    void SetStandaloneCrewLocation(LandingSite site)
    {
        foreach (StandaloneCrew crew in m_standaloneCrewBrain.StandaloneCrews)
        {
            crew.Locations = site.AgentSpawnLocations;
        }
    }
    
    void IPersistentBehaviourBase<Data>.Save(Data data)
    {
        // A drillship that is no longer AI-owned is saved as a default reference. On load it then
        // comes back as no drillship.
        data.Structure = m_structure == null ? default : m_structure.SaveReference();
        data.Drillship = m_drillship == null || !m_drillship.IsAiOwned ? default : m_drillship.SaveReference();
        data.LastStructure = m_lastStructureIndex;
        data.LastDrillship = m_lastDrillshipIndex;
        
        ((IPersistentBehaviourBase<CogMission.Data>) this).Save(data);
    }

    /// <summary>
    /// Restores the references and the last-picked indices, and points every loaded part back at
    /// this mission. The base LateLoad then restores IsRunning, which PostLoad reads.
    /// </summary>
    void IPersistentBehaviourLateLoad<Data>.LateLoad(Data data)
    {
        m_structure = data.Structure.LoadReference<Structure>();
        m_drillship = data.Drillship.LoadReference<CogDrillshipBrain>();
        m_lastDrillshipIndex = data.LastDrillship;
        m_lastStructureIndex = data.LastStructure;
        
        if (m_drillship != null)
        {
            m_drillship.MissionReference.Mission = this;
        }
        if (m_standaloneCrewBrain != null)
        {
            m_standaloneCrewBrain.MissionReference.Mission = this;
        }
        if (m_structure != null && m_structure.StandaloneCrewBrain != null)
        {
            m_structure.StandaloneCrewBrain.MissionReference.Mission = this;
        }
        
        ((IPersistentBehaviourLateLoad<CogMission.Data>) this).LateLoad(data);
    }

    /// <summary>
    /// Runs only for a running mission. It ends the mission if the configured objective or the
    /// player drillship is missing.
    /// </summary>
    void IPersistentBehaviourPostLoad.PostLoad()
    { 
        if (!IsRunning)
            return;

        var drillship = GlobalGameState.GetState().PlayerDrillship;
        if ((!m_isDrillshipMainObjective && m_structure == null && m_structures.Length != 0) ||
            (m_isDrillshipMainObjective && m_drillship == null && m_drillships.Length != 0) ||
            drillship == null)
        {
            EndMission();
            return;
        }

        if (!m_isDrillshipMainObjective && m_structures.Length != 0)
        {
            // The death subscription isn't saved, so it is rebuilt here.
            m_structureDeath.Init(OnStructureDeath);
            m_structureDeath.Subscribe(m_structure.gameObject);
        }
        if (m_standaloneCrewBrain != null && TryGetPlayerLandingSite(out var site) && MissionLocations.IsWithingMissionLocations(site))
        {
            SetStandaloneCrewLocation(site);
        }
    }

    /// <summary>
    /// Extends the base data so the base Save and LateLoad fill IsRunning on the same object.
    /// </summary>
    public new class Data : CogMission.Data
    {
        public ObjectReference Structure;
        public ObjectReference Drillship;
        public int LastStructure;
        public int LastDrillship;
    }
}
