/*
 * Each frame while the map is below the surface, this collects the level links that touch the
 * map's island level and that map memory has seen at either end, then turns them into markers at
 * their map positions. `m_memory` is fetched in `OnEnable` and read every frame; `Setup` is the
 * initializer this component passes to `EnsureItems`.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MapLinkUi : MonoBehaviour, ITemplateInitializer<IslandLevelLink>
{
	[NotNull][SerializeField] private MapUi m_map;
	[NotNull] [SerializeField] private RectTransform m_markerContainer;
	[NotNull] [SerializeField] private TravelTargetUi m_markerTemplate;
	/***********************************************************************************/
	private List<IslandLevelLink> m_links = new List<IslandLevelLink>(64);
	/// <summary>
	/// Stays null when the current island has no `MapMemory`, and then no link passes the filter.
	/// </summary>
	private MapMemory? m_memory;
	/***********************************************************************************/
	private void OnEnable()
	{
		m_memory = Island.Current.TryGetComponentSafe<MapMemory>();
	}

	private void Update()
	{
		// The list is rebuilt every frame; on the surface it stays empty, so `EnsureItems` gets no
		// items.
		m_links.Clear();
		if (!m_map.Surface)
		{
			foreach (var link in TrackingHandler<IslandLevelLink>.Instances)
			{
				var p = link.TravelPosition;
				// The link must touch the displayed level and be remembered as visible at its
				// travel position on its top or bottom level.
				if ((link.TopLevel == m_map.IslandLevel || link.BottomLevel == m_map.IslandLevel)
					&& m_memory != null && (m_memory.IsVisible(link.TopLevel, false, p) || m_memory.IsVisible(link.BottomLevel, false, p))
				)
				{
					m_links.Add(link);
				}
			}
		}
		this.EnsureItems(m_markerContainer.gameObject, m_markerTemplate.gameObject, m_links.GetEnumerator());
	}

	void ITemplateInitializer<IslandLevelLink>.Setup(GameObject instance, IslandLevelLink link)
	{
		instance.GetComponent<TravelTargetUi>().Target = link;
		instance.GetComponentInChildren<Image>().overrideSprite = link.Icon;
		((RectTransform)instance.transform).anchoredPosition = m_map.WorldToMapSpace(link.transform.position);
	}
}
