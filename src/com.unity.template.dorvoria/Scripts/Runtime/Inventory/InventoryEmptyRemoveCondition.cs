/*
 * Allows an object to be removed only once its listed inventories can be emptied. Each inventory
 * holding items is first moved into the online cargo reached through this object's
 * OnlineCargoConnector, and then into the player's Inventory. If both fail for any inventory,
 * removal is refused and the notification asset's name is returned as the error id.
 */
using UnityEngine;

public class InventoryEmptyRemoveCondition : MonoBehaviour, IRemoveCondition
{
    [NotNull]
    [SerializeField]
    Inventory[] m_inventories = EmptyArray<Inventory>.Value;

    [NotNull, SerializeField, Tooltip("Notification displayed to player when object cannot be removed")]
    HudNotification m_notification;

    void Reset()
    {
        m_inventories = GetComponents<Inventory>();
    }

    bool IRemoveCondition.Evaluate(GameObject player, out string errorNotificationId)
    {
        Inventory playerInventory = null;
        OnlineCargoConnector onlineCargo = null;
        foreach (Inventory inventory in m_inventories)
        {
            if (inventory.UsedSlotCount > 0)
            {
                if ((!gameObject.TryCacheComponentSafe(ref onlineCargo) || (onlineCargo.OnlineCargo == null) || !onlineCargo.OnlineCargo.MoveItemsOut(inventory)) &&
                    (!player.TryCacheComponentSafe(ref playerInventory) || !inventory.MoveAllItems(playerInventory)))
                {
                    errorNotificationId = m_notification.name;
                    return false;
                }
            }
        }
        errorNotificationId = null;
        return true;
    }
}
