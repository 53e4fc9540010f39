/*
 * Holds the inventory screen's left and right tab panels and picks their default tabs on start, on
 * enable and whenever a new use context is set. Defaults come from UiContextInventoryData on the
 * context when it has one.
 */
using UnityEngine;

public class InventoryUiContext : UiContext
{
	[NotNull]
	[SerializeField]
	private InventoryTabContainerUi m_leftPanel;

	[NotNull]
	[SerializeField]
	private InventoryTabContainerUi m_rightPanel;

	public InventoryTabContainerUi LeftPanel => m_leftPanel;

	public InventoryTabContainerUi RightPanel => m_rightPanel;

	private void Start()
	{
		ActivateDefaultTabs();
	}

	private void OnEnable()
	{
		ActivateDefaultTabs();
	}

	public override void SetContext(UseContext context)
	{
		base.SetContext(context);
		ActivateDefaultTabs();
	}

	public InventoryTabContainerUi GetOtherPanel(InventoryTabContainerUi panel)
	{
		// Every panel other than the left one, null included, maps to the left panel.
		if (!(m_leftPanel != panel))
		{
			return m_rightPanel;
		}
		return m_leftPanel;
	}

	private void ActivateDefaultTabs()
	{
		if (Context.TryGetComponentSafe<UiContextInventoryData>(out var inventoryData))
		{
			m_leftPanel.ActivateTab(inventoryData.LeftTab);
			m_rightPanel.ActivateTab(inventoryData.RightTab);
		}
		else
		{
			// Without context data, the left panel shows Character. The right panel shows Context
			// when there is no context, and otherwise Online, falling back to Context if no Online
			// tab could be activated.
			m_leftPanel.ActivateTab(InventoryTabKind.Character);
			if (Context == null)
			{
				m_rightPanel.ActivateTab(InventoryTabKind.Context);
			}
			else if (!m_rightPanel.ActivateTab(InventoryTabKind.Online))
			{
				m_rightPanel.ActivateTab(InventoryTabKind.Context);
			}
		}
	}
}
