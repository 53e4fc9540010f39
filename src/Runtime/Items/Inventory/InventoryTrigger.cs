/*
 * Shows one set of objects while the inventory holds at least one of the listed items, and another
 * set while it holds none. Start applies the initial state. Update polls the inventory's Version
 * each frame and rechecks the items only when it has changed.
 */
using UnityEngine;

namespace Dorvoria
{
	public class InventoryTrigger : MonoBehaviour
	{
		[NotNull]
		[SerializeField]
		private InventoryBase m_inventory;
		[SerializeField]
		[Tooltip("Items to check for")]
		private ItemDefinition[] m_items = EmptyArray<ItemDefinition>.Value;
		[SerializeField]
		[Tooltip("Objects enabled when player has any item from list")]
		private Object[] m_enabledObjects = EmptyArray<Object>.Value;
		[SerializeField]
		[Tooltip("Objects enabled when player has no item from list")]
		private Object[] m_disabledObjects = EmptyArray<Object>.Value;
		private bool m_enabled;
		/// <summary>
		/// Starts at -1 and is replaced by the inventory's Version in Start.
		/// </summary>
		private int m_version = -1;
		private void Start()
		{
			m_enabled = HasAnyItem();
			m_version = m_inventory.Version;
			ActivateObjects(m_enabled);
		}
		private void Update()
		{
			if(m_version != m_inventory.Version)
			{
				m_version = m_inventory.Version;
				Refresh();
			}
		}
		private void Refresh()
		{
			// Toggles the objects only when the result differs from the current state.
			if(m_enabled != HasAnyItem())
			{
				m_enabled = !m_enabled;
				ActivateObjects(m_enabled);
			}
		}
		private void ActivateObjects(bool hasAnyItem)
		{
			new System.ReadOnlySpan<Object>(m_enabledObjects).SetActive(hasAnyItem);
			new System.ReadOnlySpan<Object>(m_disabledObjects).SetActive(!hasAnyItem);
		}
		/// <summary>
		/// Asking GetAmount for at most 1 ends each check at the first matching stack. An empty
		/// item list yields false, so the disabled objects are shown.
		/// </summary>
		private bool HasAnyItem()
		{
			foreach(ItemDefinition item in m_items)
			{
				if(m_inventory.GetAmount(item, 1) > 0)
				{
					return true;
				}
			}
			return false;
		}
	}
}
