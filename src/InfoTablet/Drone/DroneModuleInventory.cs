/*
 * Allows transfers only between this inventory and the connected online cargo, and only for a user
 * listed in the active users. Every other transfer gets CooperativeResult.None.
 */
using UnityEngine;

public class DroneModuleInventory : Inventory
{
    [SerializeField, NotNull] private OnlineCargoConnector m_connector;
    [SerializeField, NotNull] private ActiveUsers m_users;

    public override CooperativeResult ValidateTransfer(InventoryBase source, InventoryBase target, GameObject user)
    {
        var other = source == this ? target : source;
        return other == m_connector.OnlineCargo && m_users.Contains(user) ? new CooperativeResult(2) : CooperativeResult.None;
    }
}
