/*
 * When the help input action fires, raycasts all UI under the mouse. It opens the help page of the
 * first hit, in EventSystem's sort order, that has an IHelpProvider on itself or on a parent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class UiHelp : MonoBehaviour
{
	[NotNull, SerializeField] private InputActionReference m_helpAction;
	private List<RaycastResult> m_tmpRayCasts = new List<RaycastResult>(32);

	private void Update()
	{
		HandleHelpInput();
	}

	private void HandleHelpInput()
	{
		if (m_helpAction.action.triggered)
		{
			// pointerId -1 is the left mouse button in Unity's pointer convention.
			PointerEventData pointerEventData = new PointerEventData(EventSystem.current)
			{
				pointerId = -1,
				position  = Input.mousePosition,
			};

			using var scope = CollectionExtensions.Temporary(m_tmpRayCasts);

			EventSystem.current.RaycastAll(pointerEventData, m_tmpRayCasts);
			foreach (RaycastResult result in m_tmpRayCasts)
			{
				if (result.gameObject.TryGetComponentInParent<IHelpProvider>(out IHelpProvider helpProvider))
				{
					Help.OpenPage(helpProvider.HelpCommand);
					return;
				}
			}
		}
	}
}
