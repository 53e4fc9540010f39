/*
 * Steps the dropdown's selected option on left or right move input, wrapping at both ends; other
 * directions, or an inactive, non-interactable or empty dropdown, use normal navigation.
 */
using Rock.Attributes;
using Rock.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Select by pressing left or right on the dropdown
/// </summary>
public class DropdownWithHorizontalMoveSelect : TMP_Dropdown
{
	/// <inheritdoc />
	public override void OnMove(AxisEventData eventData)
	{
		if (IsActive() && IsInteractable() && options.Count > 0)
		{
			if (eventData.moveDir == MoveDirection.Left)
			{
				// Left from the first option wraps to the last.
				value = value > 0 ? value - 1 : options.Count - 1;
				return;
			}

			if (eventData.moveDir == MoveDirection.Right)
			{
				value = (value + 1) % options.Count;
				return;
			}
		}

		base.OnMove(eventData);
	}
}
