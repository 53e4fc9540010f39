/*
 * Regeneration point that refills a loot inventory from a loot definition on respawn and empties
 * it on clear. It is synced to clients within a set distance.
 */
using UnityEngine;
using UnityEngine.Networking;

public class LootRespawn : RegenerationLocation
{
	[NotNull]
	[SerializeField]
	private LootInventory m_inventory;
	[SerializeField]
	private float m_syncDistance = 150;
	[NotNull]
	[SerializeField]
	private LootDefinition m_loot;
	[SerializeField, Tooltip("How many item sets to spawn, multiplier for LootDefinition.MinSetCount and LootDefinition.MaxSetCount")]
	private float m_setCountMultiplier = 1.0f;
	[SerializeField, Tooltip("Amount multiplier for each item spawned")]
	private float m_amountMultiplier = 1.0f;

	public override void Clear()
	{
		m_inventory.Clear();
		m_inventory.UpdateState();
	}

	public override void Respawn(IslandState state)
	{
		// The lock is lifted only while loot is spawned, and the inventory is left locked
		// afterwards whatever its state before.
		m_inventory.IsLocked = false;
		m_loot.SpawnLoot(m_inventory, m_setCountMultiplier, m_amountMultiplier);
		m_inventory.IsLocked = true;
	}

	public override bool OnCheckObserver(NetworkConnection conn, bool currentlyVisible)
	{
		// Visibility does not depend on contents; clients that already see it get the hysteresis
		// margin added.
		return conn.IsWithinDistance(transform, m_syncDistance + (currentlyVisible ? GlobalConfig<GameplayConfig>.Value.SyncHysteresisDistance : 0));
	}
}
