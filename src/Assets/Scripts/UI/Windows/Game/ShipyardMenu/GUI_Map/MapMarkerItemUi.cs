/*
 * Exposes a map marker item's icon image, tooltip and arrow transform as read-only properties over
 * serialized references.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapMarkerItemUi : MonoBehaviour
{
	[NotNull][SerializeField] private Image m_icon;
	[NotNull][SerializeField] private TooltipText m_tooltip;
	[NotNull][SerializeField] private RectTransform m_arrow;

	public Image Icon => m_icon;
	public TooltipText Tooltip => m_tooltip;
	public RectTransform Arrow => m_arrow;
}
