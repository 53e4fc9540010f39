/*
 * Ties a packable train module's open/closed state to the TrainCore found among its parents. Awake
 * looks up the core, train and crew and registers the module. Every target-state change goes
 * through OnSetTargetState, which forces Closed when the train is not deploying or the core
 * refuses a deployed slot, and then tells eligible crew players by RPC. The group mask is synced
 * over the network ahead of the base data and saved with the persistent data, and clients rebuild
 * the core's deployed list from the received target state.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PackableModule : Packable, IStatsProvider, IPersistentBehaviourLateLoad<DataPackableModule>
{
    public int CoreSlotCount => m_coreSlotCount;

    public int GroupMask
    {
        get => m_groupMask;
        // Only a real change reaches the core, which receives both the old and new masks before
        // the field is overwritten. All dirty bits are then set so the next OnSerialize sends the
        // mask.
        internal set
        {
            if (m_groupMask != value)
            {
                m_core.SetGroupDirty(this, m_groupMask, value);
                m_groupMask = value;
                SetDirtyBit(uint.MaxValue);
            }
        }
    }

    public TrainCrew Crew => m_crew;

    public TrainCore Core => m_core;

    /// <summary>
    /// True when there is no Train, for example when no TrainCore sits above the module.
    /// </summary>
    public bool CanBeOpened => m_train == null || m_train.State == TrainState.Deploy;

    public GridModule Module => m_gridModule;

    [NotNull]
    [SerializeField]
    private GridModule m_gridModule;

    [SerializeField]
    [Tooltip("How many core slots the module occupies when unpacked")]
    private int m_coreSlotCount = 1;

    [SerializeField, BitField]
    [Tooltip("Bitfield of groups to which module belongs, used by State Saver")]
    private int m_groupMask = 0;

    private TrainCore m_core;

    private TrainCrew m_crew;
    private Train m_train;

    private static readonly RpcProxySite<PackableModule, EmptyNetworkData> m_rpcNotEnoughSlots = new RpcProxySite<PackableModule, EmptyNetworkData>(
        (comp, _) => comp.OnRpcNotEnoughSlots());

    protected override void Reset()
    {
        base.Reset();

        TryGetComponent(out m_gridModule);
    }

    /// <summary>
    /// If no TrainCore is found, m_core, m_train and m_crew stay null, and the guarded core calls
    /// below are skipped.
    /// </summary>
    protected override void Awake()
    {
        m_core = GetComponentInParent<TrainCore>();

        if (m_core != null)
        {
            m_train = m_core.GetComponent<Train>();
            m_crew = m_core.GetComponent<TrainCrew>();
            m_core.Register(this);
        }

        base.Awake();
    }

    protected override void OnDestroy()
    {
        if (m_core != null)
        {
            m_core.Unregister(this);
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Only the deployed registration is dropped here. The full Unregister happens in OnDestroy.
    /// </summary>
    private void OnDisable()
    {
        // OnDestroy is not necessarily called when modules are removed
        if (m_core != null)
        {
            m_core.UnregisterDeployed(this);
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // The mask is written before the base data, and OnDeserialize reads it back in the same
        // order.
        writer.WriteInt32(m_groupMask);

        return base.OnSerialize(writer, initialState);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        var oldGroupMask = m_groupMask;

        m_groupMask = reader.ReadInt32();

        base.OnDeserialize(reader, initialState);

        // An initial snapshot does not report a mask change to the core, but it still updates the
        // deployed registration.
        if (m_core != null)
        {
            if (!initialState && m_groupMask != oldGroupMask)
                m_core.SetGroupDirty(this, oldGroupMask, m_groupMask);

            // Always build the deployed list on the clients, even if the module will be effectively closed immediately
            if (TargetState == PackableState.Closed)
                m_core.UnregisterDeployed(this);
            else
                m_core.RegisterDeployed(this);
        }
    }

    /// <summary>
    /// Group is a bit index: group 3 tests mask &amp; 8.
    /// </summary>
    public bool HasGroup(int group)
    {
        return (m_groupMask & (1 << group)) != 0;
    }

    public bool CanBeControlledBy(GameObject user)
    {
        return m_crew != null && m_crew.CanUse(user);
    }

    /// <summary>
    /// Uses m_core without a null check, so it expects a core. For example, with CoreSlotCount 2
    /// and 1 slot available, a closed module passes only if it is already in DeployedModules.
    /// </summary>
    public bool HasEnoughCoreSlotsToOpen()
    {
        // If we are already opening or open, or there are enough slots left, sure.
        if (TargetState == PackableState.Closed && m_core.AvailableSlotCount < CoreSlotCount)
            return m_core.DeployedModules.Contains(this); // Check for existence (after nested deployment, the roots are no longer registered).

        return true;
    }

    /// <summary>
    /// A train outside Deploy forces Closed and clears updateDeployState. If RegisterDeployed
    /// returns false, the module closes and the crew is notified.
    /// </summary>
    protected override void OnSetTargetState(PackableState newState, bool instant, bool updateDeployState)
    {
        if (!CanBeOpened)
        {
            newState = PackableState.Closed;
            updateDeployState = false;
        }

        if (m_core != null)
        {
            if (newState == PackableState.Closed)
                m_core.UnregisterDeployed(this);
            else if (!m_core.RegisterDeployed(this))
            {
                newState = PackableState.Closed;
                NotifyCrewCannotDeploy();
            }
        }

        base.OnSetTargetState(newState, instant, updateDeployState);
    }

    private void NotifyCrewCannotDeploy()
    {
        // The crew might not exist (Module Spawner).
        if (m_crew != null)
        {
            // Sends the RPC only to connections whose player the crew accepts. Other connections
            // receive nothing.
            for (var i = 0; i < NetworkServer.connections.Count; i++)
            {
                var connection = NetworkServer.connections[i];

                if (connection.TryGetPlayer(out var player) && m_crew.CanUse(player))
                {
                    m_rpcNotEnoughSlots.CallRpc(connection, this, default(EmptyNetworkData));
                }
            }
        }
    }

    private void OnRpcNotEnoughSlots()
    {
        HudNotifications.Add("CannotDeployNoCoreSlots", Module.Item.Name);
    }

    void IStatsProvider.GetStats(PropertySet result)
    {
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.CoreSlotUsage, m_coreSlotCount);
    }

    /// <summary>
    /// Writes the group mask, then hands the same data to the base Packable save through the
    /// interface cast.
    /// </summary>
    void IPersistentBehaviourBase<DataPackableModule>.Save(DataPackableModule data)
    {
        data.GroupMask = m_groupMask;

        ((IPersistentBehaviourBase<DataPackable>)this).Save(data);
    }

    void IPersistentBehaviourLateLoad<DataPackableModule>.LateLoad(DataPackableModule data)
    {
        // Assigns the field directly, bypassing the GroupMask setter, so the core is not told and
        // no dirty bit is set.
        m_groupMask = data.GroupMask;

        ((IPersistentBehaviourLateLoad<DataPackable>)this).LateLoad(data);
    }
}
