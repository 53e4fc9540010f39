/*
 * Each frame collects every other player standing on the surface level the map shows. It passes
 * them with the map to Ensure on the container, using the MapMarkerOtherPlayer template.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MapMarkerOtherPlayers : MonoBehaviour
{
	[NotNull][SerializeField] private MapUi m_map;
	[NotNull][SerializeField] private RectTransform m_container;
	[NotNull][SerializeField] private MapMarkerOtherPlayer m_template;

	/// <summary>
	/// The list is static, so all instances share one scratch list.
	/// </summary>
	private static List<Player> m_tmpList = new List<Player>(16);

	private void Update()
	{
		using var __ = m_tmpList.Temporary();

		var myPlayer = Player.Local;
		foreach (var player in Player.Players)
		{
			bool visible = m_map.Surface 
			            && player.TryGetComponentSafe(out ZoneDetector detector)
			            && m_map.IslandLevel == Island.Current.Levels.GetIslandLevel(detector.PrimaryZone);

			if (player.gameObject != myPlayer && visible)
			{
				m_tmpList.Add(player);
			}
		}

		m_container.gameObject.Ensure(m_template, m_map, m_tmpList.GetEnumerator());
	}
}
