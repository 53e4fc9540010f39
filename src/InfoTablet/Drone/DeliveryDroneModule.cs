/*
 * Runs drone deliveries on the server: items in the module's inventory are loaded into a helper
 * drone, which is then deployed to a chosen placement. LoadItemsAndDeploy stores the target and
 * orders the drone back. Each drone state change then moves the drone's inventory into the parent
 * cargo, loads the module inventory and deploys the drone. The pending placement is synced to
 * clients and persisted. If the drone is lost while a delivery is pending, the module inventory is
 * emptied into cargo instead.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public interface IDeliveryDroneCustomTargets
{
    bool TryGetDeliveryTarget(out VerticalPlacement target);
}

/// <summary>
/// Execution order 1 runs this component's Awake and OnEnable after components with the default
/// order 0.
/// </summary>
[DefaultExecutionOrder(1)]
public class DeliveryDroneModule : NetworkBehaviour, IPersistentBehaviour<DataDeliveryDroneModule>, IDrillshipSystem
{
    public HelperDroneModule Module => m_module;
    public VerticalPlacement? DeliveryPlacement => m_deliveryPlacement;

    [SerializeField, NotNull] private HelperDroneModule m_module;
    [SerializeField, NotNull] private Inventory m_inventory;
    [SerializeField, NotNull] private ActiveUsers m_activeUsers;

    /// <summary>
    /// The pending delivery target. It holds a value only between LoadItemsAndDeploy and the
    /// deploy, or until the drone is lost.
    /// </summary>
    private VerticalPlacement? m_deliveryPlacement;
    private OnlineCargo m_cargo;
    private Action<HelperDrone> m_droneStateChanged;
    private Inventory m_droneInventory;

    protected override void Reset()
    {
        base.Reset();
        TryGetComponent(out m_module);
    }

    private void Awake()
    {
        // The delegate is kept in a field so that OnDestroy removes the same instance it added
        // here.
        m_droneStateChanged = (HelperDrone drone) => OnDroneStateChanged();
        m_module.DroneStateChanged += m_droneStateChanged;

        gameObject.TryGetComponentInParent(out m_cargo);
    }

    private void OnDestroy()
    {
        m_module.DroneStateChanged -= m_droneStateChanged;
    }

    private void OnEnable()
    {
        m_module.Drillship.RegisterSystem(this);
        // Re-evaluates the state on enable, because a state change made while the component was
        // disabled would otherwise be missed.
        OnDroneStateChanged();
    }

    private void OnDisable()
    {
        m_module.Drillship.UnregisterSystem<DeliveryDroneModule>(this);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // The layout is a presence flag followed by the placement. OnDeserialize reads it back in
        // the same order.
        writer.WriteBool(m_deliveryPlacement.HasValue);
        if (m_deliveryPlacement.HasValue)
        {
            m_deliveryPlacement.Value.Serialize(writer);
        }
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (reader.ReadBool())
        {
            m_deliveryPlacement = VerticalPlacement.Deserialize(reader);
        }
        else
        {
            m_deliveryPlacement = null;
        }
        base.OnDeserialize(reader, initialState);
    }

    private void OnDroneStateChanged()
    {
        if (NetworkServer.active)
        {
            // Drone gone with a delivery pending: the loaded items go to cargo and the delivery is
            // cancelled.
            if (m_module.Drone == null && m_deliveryPlacement.HasValue)
            {
                MoveToCargo(m_inventory);
                m_deliveryPlacement = null;
                SetDirtyBit(uint.MaxValue);
            }
            else if (m_module.Drone.TryCacheComponentSafe(ref m_droneInventory) && m_module.Drone.CurrentState == HelperDroneState.InDepo)
            {
                MoveToCargo(m_droneInventory);
                if (m_deliveryPlacement.HasValue)
                {
                    m_inventory.MoveAllItems(m_droneInventory);
                    m_module.Drone.Deploy(m_deliveryPlacement.Value);
                    m_deliveryPlacement = null;
                    SetDirtyBit(uint.MaxValue);
                }
                else if (m_droneInventory.UsedSlotCount > 0)
                {
                    // With no delivery pending, items that could not be moved to cargo (for
                    // example when there is no cargo) trigger a retry after 1.5 seconds.
                    this.OnUpdate(1.5f, (DeliveryDroneModule module) => module.OnDroneStateChanged(), false);
                }
            }
        }
    }

    private void MoveToCargo(Inventory inventory)
    {
        // Does nothing when no OnlineCargo was found in the parents during Awake. Passing
        // int.MaxValue moves each slot's whole stack.
        if (m_cargo != null)
        {
            for (int i = 0; i < inventory.SlotCount; i++)
            {
                inventory.MoveTo(gameObject, i, int.MaxValue, m_cargo);
            }
        }
    }

    public override bool ValidateCommand(NetworkConnection sender, int cmdHash)
    {
        // Only active users of this module may send commands to it.
        return m_activeUsers.IsActiveUser(CommandContext.Player, ValidationFlags.Default);
    }

    public void LoadItemsAndDeploy(VerticalPlacement placement)
    {
        // Does nothing without a drone. Calling OnDroneStateChanged right after Return covers a
        // drone that is already in the depot.
        if (m_module.Drone != null)
        {
            m_deliveryPlacement = placement;
            SetDirtyBit(uint.MaxValue);
            m_module.Drone.Return();
            OnDroneStateChanged();
        }
    }

    public void Save(DataDeliveryDroneModule data)
    {
        data.DeliveryTarget = m_deliveryPlacement;
    }

    public void Load(DataDeliveryDroneModule data)
    {
        // Restores a delivery that was pending when the game was saved.
        m_deliveryPlacement = data.DeliveryTarget;
    }
}
