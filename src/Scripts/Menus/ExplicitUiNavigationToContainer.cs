using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// On move in the given direction, selects the first or last active selectable in a container
/// </summary>
public class ExplicitUiNavigationToContainer : MonoBehaviour, IMoveHandler
{
	/// <summary>
	/// Children to iterate to find selectable that is active and selectable
	/// </summary>
	[SerializeField, NotNull]
	private Transform m_container = null!;

	/// <summary>
	/// Element to select when container is empty or does not contain any selectable
	/// </summary>
	[SerializeField, Tooltip("Element to select when container is empty or does not contain any selectable")]
	private Selectable m_defaultElement = null!;

	/// <summary>
	/// Move direction to react
	/// </summary>
	[SerializeField]
	private MoveDirection m_direction;
	
	/// <summary>
	/// Navigate to first or last element
	/// </summary>
	[SerializeField, Tooltip("Navigate to first or last element")]
	private bool m_firstElement;

	/// <inheritdoc />
	public void OnMove(AxisEventData eventData)
	{
		if (eventData.used == false && eventData.moveDir == m_direction
		                            && TryGetSelectable(out Selectable selectable))
		{
			eventData.selectedObject = selectable.gameObject;
		}
	}

	/// <summary>
	/// Try getting selectable to select
	/// </summary>
	/// <param name="selectable"></param>
	/// <returns></returns>
	private bool TryGetSelectable(out Selectable selectable)
	{
		if (TryGetChild(out Transform child) && child.gameObject.TryGetComponentInChildren(out selectable))
		{
			return true;
		}

		selectable = m_defaultElement;
		return selectable != null;
	}
	
	/// <summary>
	/// Try getting child
	/// </summary>
	/// <param name="child"></param>
	/// <returns></returns>
	private bool TryGetChild(out Transform child)
	{
		int childCount = m_container.childCount;
		for (int i = 0, _ = childCount; i < _; i++)
		{
			// Skip inactive children
			int childIndex = m_firstElement ? i : m_container.childCount - 1 - i;
			child = m_container.GetChild(childIndex);
			if (child.gameObject.activeInHierarchy)
			{
				return true;
			}
		}

		child = null;
		return false;
	}
}
