/*
 * Force-adds reward items into a set inventory, then tells clients they arrived directly.
 */
using UnityEngine;

public class RewardDeliveryInventory : RewardDelivery
{
	[NotNull]
	[SerializeField]
	[Tooltip("Inventory where reward will be delivered")]
	private Inventory m_inventory;

	public override void Deliver(InventoryReader items)
	{
		m_inventory.ForceAdd(items);
		// Called with no rewarded player or target; does nothing off the server.
		RewardDeliveryRpc.SendRpc(RewardDeliveryMethod.Directly, items);
	}
}
