/*
 * Sends the module's mining drone out to a deposit whenever it sits Idle, on the server. Each
 * DroneStateChanged event and each enable calls TryDeployDrone. That call first empties the
 * drone's inventory into the drillship cargo; if anything is left, it sets DroneCannotUnload,
 * shows an error and schedules a retry after 2 seconds. Otherwise it picks a random deposit at the
 * train's location whose ore appears in the item panel, plus a reachable NavMesh point beside it.
 * The cannot-unload flag is synced to clients, which replay a HUD notification every 5 seconds
 * while it stays set.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;
using System;

[DefaultExecutionOrder(1)]
public class MiningDroneModule : NetworkBehaviour, IDrillshipSystem
{
    [NotNull]
    [SerializeField]
    private HelperDroneModule m_module;

    [NotNull]
    [SerializeField]
    private ItemDisplayPanel m_itemPanel;

    [SerializeField]
    private HudNotification m_cannotUnloadError;

    /// <summary>
    /// Drillship-wide registry of mining modules, fetched in Awake and joined in OnEnable;
    /// MiningFinishedNotification iterates it.
    /// </summary>
    private DrillshipSystem<MiningDroneModule> m_system;
    /// <summary>
    /// MiningDrone of the module's current drone, refreshed through TryCacheComponentSafe on each
    /// deploy attempt.
    /// </summary>
    private MiningDrone m_drone;
    /// <summary>
    /// Cached from the train's current location when deploying.
    /// </summary>
    private LandingSiteDeposits m_deposits;
    private OnlineCargo m_cargo;
    /// <summary>
    /// The delegate is stored so OnDestroy unsubscribes the same instance.
    /// </summary>
    private Action<HelperDrone> m_droneStateChanged;
    private bool m_cannotUnload;
    /// <summary>
    /// Incremented on disable and before each scheduled retry; the retry is registered with a
    /// reference to this counter.
    /// </summary>
    private long m_version;

    public HelperDroneModule Module => m_module;
    public MiningDrone Drone => m_drone;
    public DrillshipSystem<MiningDroneModule> System => m_system;

    /// <summary>
    /// Icon of the first non-null entry in the item panel, or null when every entry is null.
    /// </summary>
    public Sprite FirstOreIcon
    {
        get
        {
            foreach (var deposit in m_itemPanel.Items)
            {
                if (deposit != null)
                {
                    return deposit.GetIcon();
                }
            }
            return null;
        }
    }

    public bool DroneCannotUnload
    {
        get { return m_cannotUnload; }
        set
        {
            // The network state is dirtied only on an actual change.
            if (m_cannotUnload != value)
            {
                m_cannotUnload = value;
                SetDirtyBit(uint.MaxValue);
            }
        }
    }

    protected override void Reset()
    {
        base.Reset();

        TryGetComponent(out m_module);
    }

    private void Awake()
    {
        m_droneStateChanged = (drone) =>
        {
            TryDeployDrone();
        };
        m_module.DroneStateChanged += m_droneStateChanged;

        m_module.Drillship.TryGetComponentSafe(out m_cargo);
        m_system = m_module.Drillship.GetSystem<MiningDroneModule>();
    }

    private void OnDestroy()
    {
        m_module.DroneStateChanged -= m_droneStateChanged;
    }

    private void OnEnable()
    {
        m_system.Register(this);
        TryDeployDrone();
    }

    private void OnDisable()
    {
        m_system.Unregister(this);
        m_version++;
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WriteBool(m_cannotUnload);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        m_cannotUnload = reader.ReadBool();
        OnCannotUnloadClient();
    }

    /// <summary>
    /// Plays the error and schedules itself again in 5 seconds, so the notification repeats until a
    /// later sync clears the flag.
    /// </summary>
    private void OnCannotUnloadClient()
    {
        if (m_cannotUnload && m_cannotUnloadError != null)
        {
            m_cannotUnloadError.PlayIfNotPlaying();

            this.OnUpdate(5f, (s) =>
            {
                s.OnCannotUnloadClient();
            });
        }
    }

    public void TryDeployDrone()
    {
        if (NetworkServer.active)
        {
            // Needs the module's drone to carry a MiningDrone and be Idle; otherwise the flag is
            // cleared because there is nothing to unload.
            if (m_module.Drone.TryCacheComponentSafe(ref m_drone) && m_module.Drone.CurrentState == HelperDroneState.Idle)
            {
                // A missing cargo counts as a failed unload, so the drone does not deploy.
                if (m_cargo != null && TryUnloadInventory(m_drone.Inventory, m_cargo))
                {
                    DroneCannotUnload = false;
                    // DeployDrone's result is not checked, so a drone with no valid deposit stays
                    // Idle until the next state change or enable.
                    DeployDrone(m_drone);
                }
                else
                {
                    DroneCannotUnload = true;

                    if (m_module.PackableModule.Crew.IsPlayerOwned)
                    {
                        m_cannotUnloadError.PlayIfNotPlayingNullable();
                    }

                    // The counter is bumped before the 2-second retry is registered with a
                    // reference to it.
                    m_version++;
                    this.OnUpdate(2f, (s) => s.TryDeployDrone(), (MiningDroneModule s) => ref s.m_version);
                }
            }
            else
            {
                DroneCannotUnload = false;
            }
        }
    }

    /// <summary>
    /// Moves every slot into the target as far as it will take. Success means the inventory ended
    /// completely empty, so a cargo that accepts only part of it still fails.
    /// </summary>
    private bool TryUnloadInventory(Inventory inventory, InventoryBase unloadTo)
    {
        for (int i = 0; i < inventory.SlotCount; i++)
        {
            inventory.MoveTo(gameObject, i, int.MaxValue, unloadTo);
        }

        return inventory.UsedSlotCount == 0;
    }

    private bool DeployDrone(MiningDrone drone)
    {
        // Requires a train at a location with LandingSiteDeposits; the drone then faces the
        // deposit from the chosen spot.
        if (m_module.Train != null &&
            m_module.Train.Location != null &&
            m_module.Train.Location.TryCacheComponentSafe(ref m_deposits) &&
            TryGetRandomDeposit(m_deposits.Deposits, m_itemPanel.Items, drone.Reach, drone.Drone.AgentId, drone.Drone.AreaMask,
            out var deposit, out var location))
        {
            drone.Deploy(deposit, VerticalPlacement.LookAt(location, deposit.transform.position));

            return true;
        }

        return false;
    }

    // The deposits holding one of the ores, in the form DeployDrone calls.
    private static bool TryGetRandomDeposit(ArrayReader<DepositLocationSurface> deposits, ArrayReader<ItemDefinition> ores,
        float droneReach, int agentId, int areaMask, out DepositLocationSurface deposit, out Vector3 location)
    {
        // The buffer is sized to the deposit count and is reused for the ore-filtered subset, held
        // in its first count entries.
        Span<ushort> indices = stackalloc ushort[deposits.Count];
        int count = 0;
        foreach (ushort index in DepositGroupHelper.CreateSingle(deposits, indices))
            if (ores.Contains(deposits[index].Ore))
                indices[count++] = index;
        return TryGetRandomDeposit(deposits, indices.Slice(0, count), droneReach, agentId, areaMask, out deposit, out location);
    }

    private static bool TryGetRandomDeposit(ArrayReader<DepositLocationSurface> deposits, Span<ushort> depositIndices, 
        float droneReach, int agentId, int areaMask, out DepositLocationSurface deposit, out Vector3 location)
    {
        // Picks at random without replacement. A deposit with no reachable spot is overwritten by
        // the last index and the span shrinks by one, so [4,7,9] failing on 4 becomes [9,7]. Each
        // deposit is therefore tried at most once per call.
        while (depositIndices.Length > 0)
        {
            int index = UnityEngine.Random.Range(0, depositIndices.Length);
            deposit = deposits[depositIndices[index]];

            if (TryGetMiningLocation(deposit, droneReach, agentId, areaMask, out location))
            {
                return true;
            }
            else
            {
                depositIndices[index] = depositIndices[depositIndices.Length - 1];
                depositIndices = depositIndices.Slice(0, depositIndices.Length - 1);
            }
        }

        deposit = null;
        location = default;

        return false;
    }

    /// <summary>
    /// Samples the NavMesh within 6 units of a point 1 unit from the deposit centre in a random
    /// horizontal direction. It then projects outward along that direction to the deposit radius
    /// plus the drone reach, and snaps that point to the NavMesh within 4 units. For example,
    /// radius 3 and reach 2.65 aim 5.65 units out. It fails if either sample misses.
    /// </summary>
    public static bool TryGetMiningLocation(DepositLocationSurface deposit, float droneReach, int agentId, int areaMask, out Vector3 location)
    {
        var randomPoint = RandomExtensions.OnUnitCircle() * 1f;
        var samplingPosition = deposit.transform.position + new Vector3(randomPoint.x, 0f, randomPoint.y);

        if (NavMesh.SamplePosition(samplingPosition, out var hit, 6f, new NavMeshQueryFilter { agentTypeID = agentId, areaMask = areaMask }))
        {
            var radius = deposit.Radius + droneReach;
            var dirToSample = hit.position - deposit.transform.position;
            var droneTarget = deposit.transform.position + dirToSample.normalized * radius;

            if (NavMesh.SamplePosition(droneTarget, out hit, 4f, new NavMeshQueryFilter { agentTypeID = agentId, areaMask = areaMask }))
            {
                location = hit.position;

                return true;
            }
        }

        location = default;
        return false;
    }
}
