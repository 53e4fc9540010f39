/*
 * Reward delivery that spawns a drone prefab carrying the items on the navmesh near the player,
 * and falls back to another delivery when no spot is found. The drone is instantiated at the found
 * placement, filled with ForceAdd and spawned on the network. An RPC then reports the drone
 * delivery for that player.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

public class RewardDeliveryDrone : RewardDelivery
{
	[NotNull]
	[SerializeField]
	[Tooltip("Drone prefab, which will deliver the reward")]
	private Inventory m_dronePrefab;

	[SerializeField]
	[Tooltip("Distance from player where to search for drone surface spot")]
	private float m_droneSearchDistance = 10f;

	[SerializeField]
	[NavMeshAgentId]
	[Tooltip("NavMesh AgentId used when looking for surface position")]
	private int m_droneAgentId;

	[SerializeField]
	[NavMeshAreaMask]
	[Tooltip("NavMesh AreaMask used when looking for surface position")]
	private int m_droneAreaMask;

	[SerializeField]
	[Tooltip("Position relative to player where to start looking for surface spot")]
	private Vector3 m_distanceFromPlayer = new Vector3(1f, 0f, 4f);

	[NotNull]
	[SerializeField]
	[Tooltip("Delivery method when delivery by drone fails")]
	private RewardDelivery m_fallbackDeliver;

	public override void Deliver(InventoryReader items)
	{
		if (TryGetPosition(out var player, out var placement))
		{
			Inventory inventory = Object.Instantiate(m_dronePrefab, placement.Position, placement.Orientation);
			inventory.ForceAdd(items);
			NetworkServer.Spawn(inventory.gameObject);
			RewardDeliveryRpc.SendRpc(RewardDeliveryMethod.ByDrone, items, player);
		}
		else
		{
			m_fallbackDeliver.Deliver(items);
		}
	}

	private bool TryGetPosition(out NetworkIdentity player, out VerticalPlacement placement)
	{
		player = ((Player.Local != null) ? Player.LocalIdentity : Player.Players.First.netIdentity);
		// The search starts at m_distanceFromPlayer in the player's local space; for example,
		// (1,0,4) is one unit right and four ahead. It then takes the nearest navmesh point within
		// m_droneSearchDistance that matches the agent type and area mask.
		if ((Object)player != (Object)null && NavMesh.SamplePosition(player.transform.TransformPoint(m_distanceFromPlayer), out var hit, m_droneSearchDistance, new NavMeshQueryFilter
		{
			agentTypeID = m_droneAgentId,
			areaMask = m_droneAreaMask
		}))
		{
			// The direction passed runs from the found navmesh point toward the player's position.
			placement = new VerticalPlacement(hit.position, player.transform.position - hit.position);
			return true;
		}
		placement = default(VerticalPlacement);
		return false;
	}
}
