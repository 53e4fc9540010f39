/*
 * Closes the screen in any frame where none of the listed tabs is available, so an empty list
 * closes it at once.
 */
using UnityEngine;

public class InventoryUiAutoClose : MonoBehaviour
{
	[NotNull]
	[SerializeField]
	private UiScreen m_screen;

	[NotNull]
	[SerializeField]
	private InventoryTabUi[] m_tabs;

	private void Update()
	{
		if (!IsAnyPanelAvailable())
		{
			m_screen.CloseScreen();
		}
	}

	private bool IsAnyPanelAvailable()
	{
		foreach (InventoryTabUi tabUi in m_tabs)
		{
			if (tabUi.IsAvailable)
			{
				return true;
			}
		}
		return false;
	}
}
