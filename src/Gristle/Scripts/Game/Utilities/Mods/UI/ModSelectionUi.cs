/*
 * Passes the shared list's current selection to the callback the owner assigned to OnApply. With
 * no callback, Apply does nothing.
 */
using System;
using UnityEngine;

public class ModSelectionUi : MonoBehaviour
{
	[NotNull, SerializeField] private WorkshopBaseUi m_listUi = null;

	private Action<System.Collections.Generic.ListReader<ModId>> m_onApply;

	public Action<System.Collections.Generic.ListReader<ModId>> OnApply { get => m_onApply; set => m_onApply = value; }
	public WorkshopBaseUi ModUi => m_listUi;

	public void Apply ()
	{
		m_onApply?.Invoke(m_listUi.SelectedMods);
	}
}
