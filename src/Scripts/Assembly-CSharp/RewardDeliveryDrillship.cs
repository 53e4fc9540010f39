/*
 * Reward delivery aimed at the player's primary drillship. It first tries to add the items to the
 * inventory of the first wagon, then drops a crate on the first grid, and otherwise hands the
 * items to the fallback delivery. Each successful drillship path sends an RPC naming the method
 * used.
 */
using UnityEngine;
using UnityEngine.Networking;

public class RewardDeliveryDrillship : RewardDelivery
{
	[NotNull]
	[SerializeField]
	[Tooltip("Delivery method when player has no drillship")]
	private RewardDelivery m_fallbackDeliver;

	[Validate]
	protected ValidationErrors ValidateFallback
	{
		get
		{
			// A self-fallback would make Deliver call itself again whenever no drillship is found.
			if (!(m_fallbackDeliver != this))
			{
				return "Drillship reward '" + base.name + "' delivery has itself as a fallback.";
			}
			return ValidationErrors.None;
		}
	}

	public override void Deliver(InventoryReader items)
	{
		if (TryGetPlayerDrillship(out var wagons))
		{
			if (wagons.WagonCount > 0 && wagons.Wagons[0].Wagon.TryGetComponentSafe<Inventory>(out var inventory) && inventory.AddBatch(wagons.gameObject, items))
			{
				RewardDeliveryRpc.SendRpc(RewardDeliveryMethod.ToDrillshipWagon, items);
				return;
			}
			if (wagons.GridCount > 0)
			{
				DropCrate randomDropPrefab = InventoryDrop.GetRandomDropPrefab();
				QTransform qTransform = InventoryDrop.FindSpawnTransformForGrid(wagons.GetGrid(0));
				DropCrate dropCrate = Object.Instantiate(randomDropPrefab, qTransform.Position, qTransform.Orientation);
				InventoryDrop.AddItems(dropCrate, items);
				NetworkServer.Spawn(dropCrate.netIdentity);
				RewardDeliveryRpc.SendRpc(RewardDeliveryMethod.ToDrillshipFloor, items);
				return;
			}
		}
		m_fallbackDeliver.Deliver(items);
	}

	private static bool TryGetPlayerDrillship(out TrainWagons wagons)
	{
		// Uses the local player if there is one, otherwise the first entry in the player list, and
		// needs both a crew member component and a wagons component on its primary drillship.
		if ((((Object)Player.Local != (Object)null) ? Player.Local : Player.Players.First.GetGameObject()).TryGetComponentSafe<TrainCrewMember>(out var crewMember) && crewMember.PrimaryDrillship.TryGetComponentSafe<TrainWagons>(out wagons))
		{
			return true;
		}
		wagons = null;
		return false;
	}
}
