/*
 * Shows a factory hub's slots on world-space item displays, redrawing them only when the hub's
 * slot version, its push inventory version or its mode changes since the last redraw.
 */
using System;
using TMPro;
using UI;
using UnityEngine;

public class FactoryHubWorldUi : MonoBehaviour
{
	[SerializeField, NotNull]
	private FactoryHub m_hub;

	[SerializeField, NotNull]
	private ItemDisplayWorldUi[] m_slots = EmptyArray<ItemDisplayWorldUi>.Value;

	/// <summary>
	/// These start at -1, so the first Update redraws unless the hub already reports those same
	/// values.
	/// </summary>
	private int m_slotVersion = -1;
	private int m_inventoryVersion = -1;
	private FactoryHubMode m_mode = (FactoryHubMode)(-1);
	
	void Update()
	{
		int inventoryVersion = m_hub.Producer.GetPushInventory().Version;
		
		if (m_hub.SlotsVersion != m_slotVersion
		    || inventoryVersion != m_inventoryVersion
		    || m_hub.Mode != m_mode)
		{
			m_slotVersion = m_hub.SlotsVersion;
			m_inventoryVersion = inventoryVersion;
			m_mode = m_hub.Mode;
			
			// Displays beyond the hub's slot count are left unchanged.
			for (int i = Math.Min(m_hub.SlotCount, m_slots.Length), j = 0; j < i; j++)
			{
				var slot = m_hub[j];
				
				if (slot.Recipe != null)
				{
					FactoryHubUi.CalculateCounts(m_hub, slot, out int left, out int right);
					m_slots[j].SetItem(slot.Recipe.GetIcon(), left, right, Color.white);
				}
				else
				{
					m_slots[j].SetItem(null);
				}
			}
		}
	}
}
