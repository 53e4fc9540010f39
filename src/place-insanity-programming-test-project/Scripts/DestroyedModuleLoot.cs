using UnityEngine;

public class DestroyedModuleLoot : DestroyedModuleBehaviour, IDestroyedModuleBehaviour<GridModuleDeathLootData>
{
	[SerializeField]
	[NotNull]
	private LootInventory m_lootInventory;

	public override void OnSpawn(GameObject obj)
	{
		m_lootInventory.IsLocked = false;
		m_lootInventory.Clear();
		if (obj.TryGetComponent<GridModuleDeathLootData>(out var component))
		{
			component.SetLoot(m_lootInventory);
		}
		m_lootInventory.IsLocked = true;
	}
}
