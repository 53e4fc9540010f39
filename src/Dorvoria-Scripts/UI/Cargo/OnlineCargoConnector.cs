/*
 * Registers this object's ActiveUsers with the nearest OnlineCargo found on this object or a
 * parent while enabled. It is paired with the inventory if there is one, or with the access flag
 * if there is not. OnDisable undoes the same kind of registration. An object with an inventory is
 * also expected to carry a CargoConnector.
 */
using Rock.Attributes;
using UnityEngine;

/// <summary>
/// Connects inventory to OnlineCargo object.
/// </summary>
public class OnlineCargoConnector : MonoBehaviour
{
	[SerializeField]
	[Tooltip("Inventory to register with drillship storage, when null, only object is registered.")]
	private Inventory m_inventory;

	[SerializeField]
	[Tooltip("Allow accessing online cargo through this inventory, when false allows only visibility.")]
	private bool m_grantsAccess = true;

	[NotNull]
	[SerializeField]
	[Tooltip("Component which grants access to drillship storage")]
	private ActiveUsers m_activeUsers;

	private OnlineCargo m_onlineCargo;

	public OnlineCargo OnlineCargo => m_onlineCargo;

	[Validate("GameObject with OnlineCargoConnector with non-null inventory must contain a CargoConnector component as well.")]
	public bool HasCargoConnector
	{
		get
		{
			CargoConnector result;
			// The check passes when there is no inventory, because only inventory-backed
			// connectors need a CargoConnector.
			return m_inventory == null || base.gameObject.TryGetComponent<CargoConnector>(out result);
		}
	}

	private void Reset()
	{
		TryGetComponent<Inventory>(out m_inventory);
		m_activeUsers = GetComponent<ActiveUsers>();
	}

	private void OnEnable()
	{
		m_onlineCargo = GetComponentInParent<OnlineCargo>();
		if (m_onlineCargo != null)
		{
			// m_grantsAccess is used only in the branch with no inventory.
			if (m_inventory != null)
			{
				m_onlineCargo.Register(m_activeUsers, m_inventory);
			}
			else
			{
				m_onlineCargo.Register(m_activeUsers, m_grantsAccess);
			}
		}
	}

	private void OnDisable()
	{
		// Uses the OnlineCargo found at enable time, so it must match the Register call above.
		if (m_onlineCargo != null)
		{
			if (m_inventory != null)
			{
				m_onlineCargo.Unregister(m_activeUsers, m_inventory);
			}
			else
			{
				m_onlineCargo.Unregister(m_activeUsers);
			}
		}
	}
}
