/// <summary>How a quest reward reached the players (sent as a byte); RewardDeliveryUi shows a text per method.</summary>
public enum RewardDeliveryMethod : byte
{
	Directly,
	ToDrillshipWagon,
	ToDrillshipFloor,
	ByDrone,
	AddedToInventory,
	ToDrop,

	PlayerInventory = AddedToInventory,
}
