/*
 * Selects which of a set of inventory tabs is shown, using each tab's GameObject active flag as
 * the selection state. Activating by kind scans every tab, keeps the best available candidate as
 * ranked by IsPreferred and hides the others. Activating by instance switches straight to that
 * tab, and TryGetActiveTab reports the first active tab in array order.
 */
using UnityEngine;

public class InventoryTabContainerUi : MonoBehaviour
{
	[NotNull]
	[SerializeField]
	private InventoryTabUi[] m_tabs = EmptyArray<InventoryTabUi>.Value;

	public ArrayReader<InventoryTabUi> Tabs
	{
		get
		{
			return m_tabs;
		}
		set
		{
			m_tabs = value.ToArray();
		}
	}

	public InventoryTabUi ActiveTab
	{
		get
		{
			InventoryTabUi tab;
			if (!TryGetActiveTab(out tab))
			{
				return null;
			}
			return tab;
		}
	}

	private void Reset()
	{
		// Reset runs in the editor when the component is added or reset, so the list is filled
		// from children, inactive ones included.
		m_tabs = GetComponentsInChildren<InventoryTabUi>(includeInactive: true);
	}

	public bool ActivateTab(InventoryTabKind tabKind)
	{
		InventoryTabUi preferredTabUi = null;
		foreach (InventoryTabUi tabUi in m_tabs)
		{
			if (tabUi.IsAvailable && IsPreferred(tabKind, preferredTabUi, tabUi))
			{
				// A candidate that loses to a later tab is hidden here, so after the loop only the
				// winner can still be active.
				if (preferredTabUi != null)
				{
					preferredTabUi.gameObject.SetActive(value: false);
				}
				preferredTabUi = tabUi;
			}
			else
			{
				tabUi.gameObject.SetActive(value: false);
			}
		}
		if (preferredTabUi != null)
		{
			preferredTabUi.gameObject.SetActive(value: true);
		}
		// False when no tab is available or a tab of another kind was shown instead. For example,
		// asking for Online with no available Online tab shows some other tab and returns false.
		return preferredTabUi != null && preferredTabUi.TabKind == tabKind;
	}

	public void ActivateTab(InventoryTabUi tab)
	{
		// Does nothing if the tab is already active, is not in this container, or is unavailable.
		if (!tab.gameObject.activeSelf && ArrayHelper.Contains(m_tabs, tab) && tab.IsAvailable)
		{
			foreach (InventoryTabUi otherTab in m_tabs)
			{
				otherTab.gameObject.SetActive(otherTab == tab);
			}
		}
	}

	public bool IsActive(InventoryTabUi tab)
	{
		return tab.gameObject.activeSelf;
	}

	public bool TryGetActiveTab(out InventoryTabUi tab)
	{
		foreach (InventoryTabUi otherTab in m_tabs)
		{
			if (IsActive(otherTab))
			{
				tab = otherTab;
				return true;
			}
		}
		tab = null;
		return false;
	}

	private bool IsPreferred(InventoryTabKind preferredTab, InventoryTabUi currentTab, InventoryTabUi newTab)
	{
		// Any tab beats none, and a tab of the requested kind beats one of another kind. Otherwise
		// an already active tab wins over an inactive one, unless that would replace a matching
		// tab with a non-matching one. Ties keep the earlier tab.
		if (currentTab == null)
		{
			return true;
		}
		if (currentTab.TabKind != preferredTab && newTab.TabKind == preferredTab)
		{
			return true;
		}
		if (!currentTab.gameObject.activeSelf && newTab.gameObject.activeSelf && (currentTab.TabKind != preferredTab || newTab.TabKind == preferredTab))
		{
			return true;
		}
		return false;
	}
}
