using Rock.Attributes;
using Rock.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Select by pressing left or right on the dropdown
/// </summary>
public class DropdownHorizontalMoveSelect : MonoBehaviour, IMoveHandler
{
	/// <summary>
	/// The dropdown
	/// </summary>
	[SerializeField, NotNull]
	private TMP_Dropdown m_dropDown;

	/// <inheritdoc />
	public void OnMove(AxisEventData eventData)
	{
		if (m_dropDown.IsActive() && m_dropDown.IsInteractable() && m_dropDown.options.Count > 0)
		{
			if (eventData.moveDir == MoveDirection.Left)
			{
				m_dropDown.value = m_dropDown.value > 0 ? m_dropDown.value - 1 : m_dropDown.options.Count - 1;
				return;
			}

			if (eventData.moveDir == MoveDirection.Right)
			{
				m_dropDown.value = (m_dropDown.value + 1) % m_dropDown.options.Count;
			}
		}
	}

	/// <summary>
	/// Validate no horizontal navigation
	/// </summary>
	[Validate("Dropdown cannot not have horizontal navigation")]
	protected bool ValidateNoHorizontalNavigation => 
		m_dropDown == null || (m_dropDown.navigation.mode & Navigation.Mode.Horizontal) == 0;

	/// <summary>
	/// Validate no explicit left and right nav
	/// </summary>
	[Validate("Dropdown with explicit navigation must have Left and Right navigation empty")]
	protected bool ValidateNoExplicitLeftRightNavigation =>
		m_dropDown == null || (m_dropDown.navigation.mode & Navigation.Mode.Explicit) == 0
		                   || (m_dropDown.navigation.selectOnLeft == null
		                       && m_dropDown.navigation.selectOnRight == null);

	/// <summary>
	/// On reset
	/// </summary>
	private void Reset() => TryGetComponent(out m_dropDown);
}
