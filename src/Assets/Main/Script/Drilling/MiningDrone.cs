/*
 * Drives a helper drone that mines ore from a surface deposit, with the mining logic running only
 * on the server. When the drone enters Working, OnStateChanged reveals the map around it and
 * restarts the RoutineRun. Its OnTick then mines m_miningAmount into m_inventory every
 * m_miningInterval until the result is full or the deposit yield reaches zero, and then sends the
 * drone back. While the drone is surfacing, it claims a place among the deposit's miners through
 * TryAddMiner, or redeploys if another miner is too close. The claim is released on leaving the
 * surfacing, digging or working states, or on disable, and the estimated remaining work time is
 * synced to clients.
 */
using UnityEngine.Networking;
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class MiningDrone : NetworkBehaviour, IPersistentBehaviourLateLoad<DataMiningDrone>
{
    [SerializeField]
    [Tooltip("Time between mining ticks")]
    private float m_miningInterval = 1f;
    
    [SerializeField]
    [Tooltip("Amount of ore mined each tick")]
    private int m_miningAmount = 1;

    [SerializeField]
    [Tooltip("Radius revealed on map when drone surface for mining")]
    private float m_mapRevealRadius = 30f;

    [SerializeField]
    [Tooltip("Reach of the drone from it's pivot to the end of the jackhammer (during mining animation)")]
    private float m_reach = 2.65f;

    [SerializeField]
    [Tooltip("Radius to check for other miners to prevent overlaps")]
    private float m_minerRadius = 2f;

    [NotNull]
    [SerializeField]
    private HelperDrone m_drone;

    [NotNull]
    [SerializeField]
    private Inventory m_inventory;

    /// <summary>
    /// Created in Awake with OnTick as its body; it is only started or stopped while
    /// NetworkServer.active.
    /// </summary>
    private RoutineRun m_routine;
    /// <summary>
    /// Cached wait returned from OnTick; OnValidate rebuilds it so inspector edits of the interval
    /// take effect.
    /// </summary>
    private YieldInstruction m_waitMiningInterval;
    /// <summary>
    /// Deposit the drone is assigned to mine; it is set on deploy or load and cleared when mining
    /// ends.
    /// </summary>
    private DepositLocationSurface m_deposit;
    /// <summary>
    /// Deposit this drone was added to as a miner. It is kept apart from m_deposit so RemoveMiner
    /// still reaches the right deposit after m_deposit is cleared or changed.
    /// </summary>
    private DepositLocationSurface m_reservedDeposit;

    /// <summary>
    /// One static RPC shared by all drones; each receiving client reveals the given circle for its
    /// own local player.
    /// </summary>
    private static StaticRpcCall<Vector3, float> m_revealMapRpc = new(data =>
    {
        RpcRevealMap(data.Item1, data.Item2);
    }, true);

    public Inventory Inventory => m_inventory;
    public DepositLocationSurface Deposit => m_deposit;
    public HelperDrone Drone => m_drone;
    public float Reach => m_reach;
    public float MinerRadius => m_minerRadius;

    protected override void Reset()
    {
        base.Reset();

        // Editor reset fills the required references from components on the same GameObject.
        TryGetComponent(out m_drone);
        TryGetComponent(out m_inventory);
    }

    private void OnValidate()
    {
        m_waitMiningInterval = new WaitForSeconds(m_miningInterval);
    }

    private void Awake()
    {
        m_routine = new RoutineRun(this, OnTick);
        m_waitMiningInterval = new WaitForSeconds(m_miningInterval);

        m_drone.StateChanged += OnStateChanged;
    }

    private void OnDestroy()
    {
        m_drone.StateChanged -= OnStateChanged;
    }

    private void OnEnable()
    {
        // Resumes mining after re-enable; RestartMining ignores the call unless this is the server
        // and the drone is Working.
        RestartMining();
    }

    private void OnDisable()
    {
        // Releasing the claim here keeps a disabled drone from blocking other miners at the
        // deposit.
        if (m_reservedDeposit != null)
        {
            m_reservedDeposit.RemoveMiner(this);
            m_reservedDeposit = null;
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Only the work time is written, and true is returned every time, so each sync resends it;
        // OnDeserialize must read exactly this one float.
        writer.WriteFloat(m_drone.WorkTime);

        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        m_drone.WorkTime = reader.ReadSingle();
    }

    public void Deploy(DepositLocationSurface deposit, VerticalPlacement target)
    {
        // The deposit is stored before the drone is deployed, so any state change the drone raises
        // from Deploy onward finds m_deposit set.
        SetDeposit(deposit);
        
        m_drone.Deploy(target);
    }

    public void PauseMining()
    {
        if (NetworkServer.active)
        {
            m_routine.Stop();
        }
    }

    public void RestartMining()
    {
        // The IsRunning check keeps a routine that is already running from being reset in the
        // middle of an interval.
        if (NetworkServer.active && !m_routine.IsRunning && m_drone.CurrentState == HelperDroneState.Working)
        {
            m_routine.Restart();
        }
    }

    private void SetDeposit(DepositLocationSurface deposit)
    {
        m_deposit = deposit;
    }

    private void OnStateChanged()
    {
        if (NetworkServer.active)
        {
            // Toggle mining
            if (m_drone.CurrentState == HelperDroneState.Working)
            {
                // The reveal happens once per entry into Working, before the first mining tick.
                RevealMapToCrew();
                m_routine.Restart();
            }
            else
            {
                m_routine.Stop();
            }

            // Avoid overlap with another miner
            if (m_deposit != null && m_drone.CurrentState == HelperDroneState.GoingSurface)
            {
                // When blocked, the drone gets a new location around the same deposit, or is sent
                // back if none is found, and in both cases is forced back to Traveling.
                if (!TryAddMiner())
                {
                    if (MiningDroneModule.TryGetMiningLocation(m_deposit, m_reach, m_drone.AgentId, m_drone.AreaMask, out var location))
                    {
                        m_drone.Deploy(VerticalPlacement.LookAt(location, m_deposit.transform.position));
                    }
                    else
                    {
                        m_drone.Return();
                    }

                    m_drone.ForceState(HelperDroneState.Traveling);
                }
            }

            // On drone stop working, remove miner from deposit
            if (m_reservedDeposit != null &&
                m_drone.CurrentState != HelperDroneState.GoingSurface &&
                m_drone.CurrentState != HelperDroneState.GoingUnderground &&
                m_drone.CurrentState != HelperDroneState.Working)
            {
                m_reservedDeposit.RemoveMiner(this);
                m_reservedDeposit = null;
            }
        }
    }

    /// <summary>
    /// Returns true if this drone is already listed, or if no other MiningDrone on the deposit lies
    /// within the sum of both radii. For example, radii of 2 and 2 block any miner closer than 4
    /// units, compared as a squared distance of 16. The claim is recorded in m_reservedDeposit only
    /// on success.
    /// </summary>
    private bool TryAddMiner()
    {
        if (m_deposit.Miners.Contains(this))
        {
            return true;
        }

        foreach (var other in m_deposit.Miners)
        {
            // Miners on the deposit that are not MiningDrones are ignored for spacing.
            if (other is MiningDrone miningDrone)
            {
                if ((miningDrone.transform.position - transform.position).sqrMagnitude < MathUtil.Square(miningDrone.MinerRadius + m_minerRadius))
                {
                    return false;
                }
            }
        }

        m_reservedDeposit = m_deposit;
        m_reservedDeposit.AddMiner(this);

        return true;
    }

    private void RevealMapToCrew()
    {
        // Only drones whose target belongs to a player team reveal the map.
        if (m_drone.Target.Team.IsPlayer())
        {
            var position = m_drone.transform.position;
            var radius = m_mapRevealRadius;

            // Predictive reveal rpc, no need to wait for server response to reveal map to everyone
            foreach (var player in Player.Players)
            {
                RevealMap(player.gameObject, position, radius);
            }

            // The RPC carries the same circle to remote clients, which each reveal it for their
            // local player.
            m_revealMapRpc.CallRpc(position, radius);
        }
    }
    
    private static void RpcRevealMap(Vector3 position, float radius)
    {
        if (Player.Local != null)
        {
            RevealMap(Player.Local, position, radius);
        }
    }

    /// <summary>
    /// Marks a circle of the given radius on the surface layer of the island level under the
    /// position, in the player's SurfaceMapReveal memory; players without that component are
    /// skipped.
    /// </summary>
    private static void RevealMap(GameObject player, Vector3 position, float radius)
    {
        if (player.TryGetComponent<SurfaceMapReveal>(out var reveal))
        {
            reveal.Memory.SetCircle(Island.Current.Levels.GetIslandLevel(position), surface: true, position.GetXZ(), radius);
        }
    }

    /// <summary>
    /// Estimates the seconds of work left as DivByCeil of the stored ore plus DivByCeil of the
    /// rounded yield, each divided by the mining amount, times the interval. Yield is rounded to an
    /// int first, so 7.4 counts as 7. With no deposit or no yield, the time falls back to 0.1.
    /// </summary>
    private void UpdateWorkTime()
    {
        float time = 0.1f;

        if (m_deposit != null && m_deposit.Yield > 0)
        {
            int stored = MathUtil.DivByCeil(m_inventory.GetAmount(m_deposit.Ore, int.MaxValue), m_miningAmount);
            int dig = MathUtil.DivByCeil(Mathf.RoundToInt(m_deposit.Yield), m_miningAmount);
            time = (stored + dig) * m_miningInterval;
        }

        // Dirtying only on a change keeps an unchanged time from being resent on every tick.
        if (m_drone.WorkTime != time)
        {
            m_drone.WorkTime = time;
            SetDirtyBit(uint.MaxValue);
        }
    }

    /// <summary>
    /// The return value steers the routine: a wait instruction schedules the next tick, and
    /// YieldBreak ends it.
    /// </summary>
    private object OnTick()
    {
        if (m_drone.Module == null)
        {
            gameObject.Raise(new DeathEvent());
            return RoutineRun.YieldBreak;
        }

        if (!m_routine.IsRunning)
        {
            UpdateWorkTime();
            return m_waitMiningInterval;
        }
        // Ticking continues while the mine result is not full and yield remains. Any other
        // outcome, including a null deposit, falls through to clearing the deposit and returning
        // the drone.
        if (m_deposit != null)
        {
            var result = m_deposit.Mine(m_miningAmount, 1f, netIdentity, m_inventory);
            if (!result.IsFull && m_deposit.Yield > 0)
            {
                UpdateWorkTime();
                return m_waitMiningInterval;
            }
        }

        SetDeposit(null);
        m_drone.Return();
        
        return RoutineRun.YieldBreak;
    }

    private void OnDrawGizmos()
    {
        // Draws the spacing radius that TryAddMiner checks.
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(transform.position, m_minerRadius);
    }

    /// <summary>
    /// Only the deposit reference is saved; LateLoad reads the drone's own state, so it must run
    /// after that state has been restored.
    /// </summary>
    void IPersistentBehaviourBase<DataMiningDrone>.Save(DataMiningDrone data)
    {
        data.Deposit = m_deposit.SaveReference();
    }

    void IPersistentBehaviourLateLoad<DataMiningDrone>.LateLoad(DataMiningDrone data)
    {
        SetDeposit(data.Deposit.LoadReference<DepositLocationSurface>());

        // Rebuilds the claim that OnStateChanged would have made, for a drone saved while
        // surfacing, digging or working.
        if (m_deposit != null)
        {
            if (m_drone.CurrentState == HelperDroneState.GoingSurface ||
                m_drone.CurrentState == HelperDroneState.GoingUnderground ||
                m_drone.CurrentState == HelperDroneState.Working)
            {
                m_reservedDeposit = m_deposit;
                m_reservedDeposit.AddMiner(this);
            }
        }
    }
}
