/*
 * Base for components that decide how reward items reach the player.
 */
using UnityEngine;

public abstract class RewardDelivery : MonoBehaviour
{
	public abstract void Deliver(InventoryReader items);
}
