/*
 * Runs after default-order scripts and watches the EventSystem selection; each time it changes to
 * an object inside the scroll content, the ScrollRect is scrolled to bring it into view.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[DefaultExecutionOrder(1)]
public class ScrollToActiveElement : MonoBehaviour
{
	[SerializeField]
	[NotNull]
	private ScrollRect m_scroll;

	[SerializeField]
	private float m_edgeOffset;

	[SerializeField]
	[Tooltip("Scroll to top when closer to top than this")]
	private float m_topScroll;

	private GameObject m_lastSelection;

	[Display]
	protected float AbsoluteScroll => m_scroll.content.anchoredPosition.y;

	[Display]
	protected float MaxScroll => Mathf.Max(0f, m_scroll.content.rect.height - m_scroll.viewport.rect.height);

	private void Reset()
	{
		// Auto-assign all references:
		TryGetComponent(out m_scroll);
	}

	private void OnValidate()
	{
		m_lastSelection = null;
	}

	private void LateUpdate()
	{
		if (EventSystem.current.currentSelectedGameObject != m_lastSelection)
		{
			m_lastSelection = EventSystem.current.currentSelectedGameObject;
			if (m_lastSelection != null && m_lastSelection.transform.IsChildOf(m_scroll.content))
			{
				m_scroll.ScrollToView(m_lastSelection, m_edgeOffset, m_topScroll);
			}
		}
	}
}
