/*
 * Per-player bundle of the components and facility data that quest code reads, for example when
 * checking the drillship's items. Enabled instances are registered in a shared tracking set
 * exposed as Players. BeginContext must run before the facility-derived properties are read. It
 * refreshes the cached submarine and drillship data, picks the drillship as the active facility or
 * falls back to the submarine, rebuilds the two inventory lists and makes this instance Current
 * until EndContext clears it.
 */
using System;
using System.Collections;
using Rock.Collections;
using Rock.Networking;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class QuestPlayerBinding : QuestPlayerContextData
{
    private static QuestPlayerBinding m_current;

    [SerializeField, NotNull] private Player m_player;
    [SerializeField, NotNull] private PlayerHealth m_health;
    [SerializeField, NotNull] private TrainCrewMember m_crewMember;
    [SerializeField, NotNull] private Inventory m_inventory;
    [SerializeField, NotNull] private ZoneDetector m_zoneDetector;
    [SerializeField, NotNull] private InteriorBehaviour m_interiorBehaviour;
    [SerializeField, NotNull] private PlayerRespawn m_respawn;

    /// <summary>
    /// Rebuilt in BeginContext to hold two entries: the group inventory first, then the active
    /// facility's cargo, or its online cargo in the list below.
    /// </summary>
    private ArrayList<InventoryBase> m_groupAndCargo = new ArrayList<InventoryBase>(4);
    private ArrayList<InventoryBase> m_groupAndOnlineCargo = new ArrayList<InventoryBase>(4);

    private QuestFacilityData m_drillship;
    private QuestFacilityData m_submarine;

    /// <summary>
    /// Active facility behind the Facility properties, which is the drillship when one is bound and
    /// the submarine otherwise; the Drillship and wagon-based properties always read m_drillship.
    /// </summary>
    private QuestFacilityData m_facility;

    public static QuestPlayerBinding Current => m_current;
    public static OrderedHashSet<QuestPlayerBinding>.Reader Players => TrackingHandler<QuestPlayerBinding>.Instances;

    public Drillship Facility => m_facility.Facility;
    public TrainProduction FacilityProduction => m_facility.Production;
    public TrainRuntime FacilityRuntime => m_facility.Runtime;
    public OnlineCargo FacilityOnlineCargo => m_facility.OnlineCargo;
    public Cargo FacilityCargo => m_facility.Cargo;
    public DrillshipReachability Reachability => m_facility.Reachability;
    public Player Player => m_player;
    public TrainCrewMember CrewMember => m_crewMember;
    public PlayerHealth Health => m_health;
    public Inventory Inventory => m_inventory;
    public ZoneDetector ZoneDetector => m_zoneDetector;
    public InteriorBehaviour InteriorBehaviour => m_interiorBehaviour;
    public PlayerRespawn Respawn => m_respawn;

    public TrainRuntime DrillshipRuntime => m_drillship.Runtime;
    public Cargo DrillshipCargo => m_drillship.Cargo;

    public InventoryGroup GroupInventory => QuestSceneBinding.Instance.InventoryGroup;
    public ReadOnlySpan<InventoryBase> GroupAndCargo => m_groupAndCargo.AsReadOnlySpan();
    public ReadOnlySpan<InventoryBase> GroupAndOnlineCargo => m_groupAndOnlineCargo.AsReadOnlySpan();

    public bool IsConnected => m_respawn.IsConnected;
    public bool IsConnectedAndAwake => IsConnected && m_respawn.Sleeper.Bed == null;
    public Train Train
    {
        get
        {
            if (!TryGetWagons(out var wagons))
                return null;

            return wagons.Train;
        }
    }

    public NetworkIdentity FirstSegment
    {
        get
        {
            if (!TryGetWagons(out var wagons))
                return null;

            return wagons[0].Identity;
        }
    }

    public TrainWagons Drillship
    {
        get
        {
            if (!TryGetWagons(out var wagons))
                return null;

            return wagons;
        }
    }

    /// <summary>
    /// Falls back to an empty reader when the active facility has no production component.
    /// </summary>
    public HashSetReader<Producer> FacilityProducers => FacilityProduction != null ? FacilityProduction.Producers : HashSetReader<Producer>.Empty;

    public bool IsInsideSubmarine => QuestSceneBinding.Instance.SubmarineInterior.Contains(Player.transform.position, 0.01f);
    public bool IsInsideSubmarineTop => QuestSceneBinding.Instance.SubmarineInteriorTop.Contains(Player.transform.position, 0.01f);
    public LandingSite CurrentLandingSite
    {
        get
        {
            // A landing site is reported only while the train is deployed or surfaced; in any
            // other state, or without wagons, this is null.
            if (Train == null || (Train.State != TrainState.Deploy && Train.State != TrainState.Surface))
                return null;

            return Train.Location;
        }
    }

    public Drillship BoardedDrillship
    {
        get
        {
            if (!m_interiorBehaviour.IsInside)
                return null;

            return m_interiorBehaviour.Interior.GetComponentInParent<Drillship>();
        }
    }

    /// <summary>
    /// Compares the drillship whose interior the player is in with the player's own drillship.
    /// </summary>
    public bool IsInsideDrillship => BoardedDrillship == m_drillship.Facility;

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset, filling the serialized
    /// references from the same GameObject.
    /// </summary>
    private void Reset()
    {
        TryGetComponent(out m_player);
        TryGetComponent(out m_health);
        TryGetComponent(out m_crewMember);
        TryGetComponent(out m_inventory);
        TryGetComponent(out m_zoneDetector);
        TryGetComponent(out m_interiorBehaviour);
        TryGetComponent(out m_respawn);
    }

    private void OnEnable()
    {
        // Registering here is what makes this instance appear in Players.
        TrackingHandler<QuestPlayerBinding>.AddInstance(this);
    }

    private void OnDisable()
    {
        TrackingHandler<QuestPlayerBinding>.RemoveInstance(this);
    }

    private bool TryGetWagons(out TrainWagons wagons)
    {
        wagons = m_drillship.Wagons;
        // A wagon set with no wagons counts as missing, so Train, FirstSegment and Drillship
        // return null instead of indexing into an empty set.
        return wagons != null && wagons.WagonCount > 0;
    }

    public override void BeginContext(QuestManagerState state)
    {
        if (m_submarine.Facility != QuestSceneBinding.Instance.Submarine)
        {
            m_submarine = QuestFacilityData.Create(QuestSceneBinding.Instance.Submarine);
        }

        // Facility data is recreated only when the crew member's primary drillship object differs
        // from the cached one.
        if (m_drillship.Facility.GetGameObject() != m_crewMember.PrimaryDrillship.GetGameObject())
        {
            m_drillship = QuestFacilityData.Create(m_crewMember.PrimaryDrillship.TryGetComponentSafe<Drillship>());
        }

        m_facility = m_drillship.IsNull ? m_submarine : m_drillship;

        m_groupAndCargo.Clear();
        m_groupAndCargo.Add(GroupInventory);
        m_groupAndCargo.Add(FacilityCargo);

        m_groupAndOnlineCargo.Clear();
        m_groupAndOnlineCargo.Add(GroupInventory);
        m_groupAndOnlineCargo.Add(FacilityOnlineCargo);

        // Current is set last, once the facility and lists are ready, and EndContext resets it, so
        // it is only meaningful between the two calls.
        m_current = this;
    }

    public override void EndContext(QuestManagerState state)
    {
        m_current = null;
    }
}
