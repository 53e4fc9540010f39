/*
 * Registers the inventory with the nearest Cargo found on this object or a parent while enabled,
 * and unregisters it when disabled.
 */
using Rock.Attributes;
using UnityEngine;

/// <summary>
/// Connects inventory to a cargo (inventory aggregate) object.
/// </summary>
public class CargoConnector : MonoBehaviour
{
	[NotNull]
	[SerializeField]
	[Tooltip("Inventory to register with cargo.")]
	private InventoryBase m_inventory;

	private Cargo m_cargo;

	public Cargo Cargo => m_cargo;

	private void Reset()
	{
		TryGetComponent<InventoryBase>(out m_inventory);
	}

	private void OnEnable()
	{
		// The lookup runs on every enable. If no Cargo is found, nothing is registered and
		// OnDisable does nothing.
		m_cargo = GetComponentInParent<Cargo>();
		if (m_cargo != null)
		{
			m_cargo.Register(m_inventory);
		}
	}

	private void OnDisable()
	{
		if (m_cargo != null)
		{
			m_cargo.Unregister(m_inventory);
		}
	}
}
