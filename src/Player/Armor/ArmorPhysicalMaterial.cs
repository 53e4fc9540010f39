/*
 * Swaps the physics material on a set of colliders to match the equipped armor, and falls back to
 * a default material when no armor is worn.
 */
using UnityEngine;

public class ArmorPhysicalMaterial : MonoBehaviour
{
	[NotNull]
	[SerializeField] private Armor m_armor;

	[NotNull]
	[SerializeField] private GameObjectEvents m_events;

	[NotNull]
	[SerializeField] private PhysicsMaterial m_defaultMaterial;

	[NotNull]
	[SerializeField] private Collider[] m_colliders = EmptyArray<Collider>.Value;

	private EventSubscriber<ArmorChangedEvent> m_armorChanged;

	private void Reset()
	{
		// In the editor, reset picks up the events component from the same object.
		TryGetComponent(out m_events);
	}

	private void Awake()
	{
		m_armorChanged.Init(m_events, OnArmorChanged);
	}

	private void OnEnable()
	{
		m_armorChanged.Subscribe();
		// Applies the current armor on enable, because changes made while disabled were not heard.
		SetMaterial(m_armor.Definition);
	}

	private void OnDisable()
	{
		m_armorChanged.Unsubscribe();
	}

	private void SetMaterial(ArmorDefinition definition)
	{
		var material = definition != null ? definition.Material : m_defaultMaterial;
		foreach (var collider in m_colliders)
		{
			collider.sharedMaterial = material;
		}
	}

	private void OnArmorChanged(ArmorChangedEvent eventArgs)
	{
		SetMaterial(eventArgs.NewDefinition);
	}
}
