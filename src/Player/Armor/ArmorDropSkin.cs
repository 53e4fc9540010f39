/*
 * Spawns the broken-armor model at a set transform when the armor level drops from above zero to
 * zero. It uses the destroyed skin of the definition that was just lost. A playmode button spawns
 * the model on demand from the current armor.
 */
using UnityEngine;

public class ArmorDropSkin : MonoBehaviour
{
	[NotNull]
	[SerializeField] private GameObjectEvents m_events;

	[NotNull]
	[SerializeField] private Transform m_spawnTransform;

	[NotNull]
	[SerializeField] private Animator m_animator;

	private EventSubscriber<ArmorChangedEvent> m_armorChanged;

	private void Awake()
	{
		m_armorChanged.Init(m_events, OnArmorChanged);
	}

	private void OnEnable()
	{
		m_armorChanged.Subscribe();
	}

	private void OnDisable()
	{
		m_armorChanged.Unsubscribe();
	}

	private void OnArmorChanged(ArmorChangedEvent eventArgs)
	{
		if (eventArgs.OriginalArmorLevel > 0 && eventArgs.NewArmorLevel <= 0)
		{
			// OriginalDefinition is used because Armor clears the new definition once the level
			// reaches zero.
			SpawnDestroyed(eventArgs.OriginalDefinition.DestroyedSkin);
		}
	}

	[Button(ButtonFlags.Playmode)]
	protected void Editor_TestSpawn()
	{
		if (m_events.TryGetComponent<Armor>(out var armor) && armor.Definition != null)
		{
			SpawnDestroyed(armor.Definition.DestroyedSkin);
		}
	}

	protected void SpawnDestroyed(ArmorDestroyedModel destroyedSkin)
	{
		// Definitions without a destroyed skin spawn nothing.
		if (destroyedSkin != null)
		{
			var model = Instantiate(destroyedSkin, m_spawnTransform.position, m_spawnTransform.rotation);
			model.OnSpawn(m_animator);
		}
	}
}
