/*
 * Shows and orients the local player's sprite only while the map shows the surface at the island
 * level of the player's primary zone.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapMarkerPlayer : MonoBehaviour
{
	/////////////////////////////////////////////////////////////
	[NotNull][SerializeField] private MapUi m_map;
	[NotNull][SerializeField] private RectTransform m_playerSprite;
	/////////////////////////////////////////////////////////////
	private void Update()
	{
		var player = Player.Local;
		bool visible = m_map.Surface && player.TryGetComponentSafe(out ZoneDetector detector) 
		            && m_map.IslandLevel == Island.Current.Levels.GetIslandLevel(detector.PrimaryZone);
		
		m_playerSprite.gameObject.SetActive(visible);
		if (visible)
		{
			m_playerSprite.anchoredPosition = m_map.WorldToMapSpace(player.transform.position);
			// Forward is flattened to XZ, so facing world +Z keeps the sprite upright at angle 0.
			m_playerSprite.transform.rotation = Quaternion.Euler(0, 0, Vector2.SignedAngle(Vector2.up, player.transform.forward.GetXZ()));
		}
	}
}
