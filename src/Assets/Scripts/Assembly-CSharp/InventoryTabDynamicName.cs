/*
 * Keeps an inventory tab's title, tooltip, icon and background in step with the inventory shown by
 * its panel, re-reading them every frame in Update. Each value comes from the
 * InventoryUiExtensions getters. When a getter returns null for the title or tooltip, the matching
 * localized default is shown instead.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryTabDynamicName : MonoBehaviour, ILocalizable
{
	[UnityEngine.SerializeField]
	[LocalizedStringFormat("{0}.inventory.defaultTabTitle", "Default title of inventory")]
	private LocalizedString m_defaultTab = LocalizedString.Empty;

	[UnityEngine.SerializeField]
	[LocalizedStringFormat("{0}.inventory.defaultTooltip", "Default tooltip of inventory")]
	private LocalizedString m_defaultTooltip = "Inventory you are browsing";

	[NotNull]
	[UnityEngine.SerializeField]
	private InventoryPanelContainerUi m_uiPanel;

	[NotNull]
	[UnityEngine.SerializeField]
	private LocalizedUiText m_title;

	[NotNull]
	[UnityEngine.SerializeField]
	private LocalizedUiTooltip m_tooltip;

	[NotNull]
	[UnityEngine.SerializeField]
	private Image m_icon;

	[NotNull]
	[UnityEngine.SerializeField]
	private Image m_background;

	/// <summary>
	/// m_inventory, m_uiData and m_itemObjects are passed by ref every frame, so whatever the
	/// lookups store in them carries over between Update calls.
	/// </summary>
	private InventorySlotsBase m_inventory;

	private InventoryUiData m_uiData;

	private ItemObject m_itemObjects;

	private void Awake()
	{
		LocalizationManager.Localize(this);
	}

	private void Update()
	{
		m_uiPanel.InventorySource.TryCacheComponentSafe(ref m_inventory);
		string tabName = m_inventory.GetTabName(ref m_uiData);
		m_title.Text.text = tabName ?? ((string)m_defaultTab);
		// The tooltip text is optional; without it, the tooltip lookup is skipped entirely.
		if (m_tooltip.Text != null)
		{
			string tooltip = m_inventory.GetTooltip(ref m_uiData, ref m_itemObjects);
			m_tooltip.Text.text = tooltip ?? ((string)m_defaultTooltip);
		}
		m_icon.overrideSprite = m_inventory.GetIcon(ref m_uiData, ref m_itemObjects);
		m_background.overrideSprite = m_inventory.GetBackground(ref m_uiData, ref m_itemObjects);
	}

	void ILocalizable.Localize(LocalizationProcessor handler)
	{
		handler.Process(ref m_defaultTab);
		handler.Process(ref m_defaultTooltip);
	}
}
