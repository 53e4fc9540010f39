/*
 * Fills a locked loot inventory from the destroyed module's loot data.
 */
using UnityEngine;

public class DestroyedModuleLoot : DestroyedModuleBehaviour, IDestroyedModuleBehaviour<GridModuleDeathLootData>
{
	[SerializeField]
	[NotNull]
	private LootInventory m_lootInventory;

	public override void OnSpawn(GameObject originalModule)
	{
		m_lootInventory.IsLocked = false;
		// The inventory is unlocked and cleared before filling. It is locked again afterwards even
		// when the original module had no loot data, which leaves it empty and locked.
		m_lootInventory.Clear();
		if (originalModule.TryGetComponent<GridModuleDeathLootData>(out var lootData))
		{
			lootData.SetLoot(m_lootInventory);
		}
		m_lootInventory.IsLocked = true;
	}
}
