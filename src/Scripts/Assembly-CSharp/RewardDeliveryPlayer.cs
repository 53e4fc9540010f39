/*
 * Reward delivery that puts items into a player's inventory and drops a crate beside the player
 * when the batch does not fit. With m_everyPlayer set, each player receives the items, remote
 * players first and the local one last. Otherwise only the local player receives them, or the
 * first listed player when there is no local one.
 */
using UnityEngine;
using UnityEngine.Networking;

public class RewardDeliveryPlayer : RewardDelivery
{
	[SerializeField]
	[Tooltip("Deliver items to every player")]
	private bool m_everyPlayer;

	public override void Deliver(InventoryReader items)
	{
		if (m_everyPlayer)
		{
			foreach (Player player in Player.Players)
			{
				if (player.gameObject != (Object)(object)Player.Local)
				{
					Deliver(items, player.netIdentity, player.netIdentity);
				}
			}
			if ((Object)Player.Local != (Object)null)
			{
				Deliver(items, Player.LocalIdentity, Player.LocalIdentity);
			}
		}
		else if ((Object)Player.Local != (Object)null)
		{
			Deliver(items, Player.LocalIdentity);
		}
		else if (Player.Players.Count > 0)
		{
			Deliver(items, Player.Players.First.netIdentity);
		}
	}

	private static void Deliver(InventoryReader items, NetworkIdentity player, NetworkIdentity rpcTarget = null)
	{
		if (player.TryGetComponent<Inventory>(out var inventory) && inventory.AddBatch(player.gameObject, items))
		{
			RewardDeliveryRpc.SendRpc(RewardDeliveryMethod.AddedToInventory, items, player, rpcTarget);
			return;
		}
		// Reached when the player has no Inventory or AddBatch refuses the batch.
		DropCrate dropCrate = InventoryDrop.CreateForPlayer(player.transform);
		InventoryDrop.AddItems(dropCrate, items);
		NetworkServer.Spawn(dropCrate.netIdentity);
		RewardDeliveryRpc.SendRpc(RewardDeliveryMethod.ToDrop, items, player, rpcTarget);
	}
}
