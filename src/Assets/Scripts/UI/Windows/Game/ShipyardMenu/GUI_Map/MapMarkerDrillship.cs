/*
 * Places the local player's primary drillship on a map. One sprite is used when the map shows the
 * drillship's level and layer, another when it shows a different one, and both are hidden when
 * there is no drillship.
 */
using UnityEngine;

public class MapMarkerDrillship : MonoBehaviour
{
	/////////////////////////////////////////////////////////////
	[NotNull][SerializeField] private MapUi m_map;
	[NotNull][SerializeField] private RectTransform m_drillshipSprite;
	[NotNull][SerializeField] private RectTransform m_differentLevelSprite;
	[SerializeField] private bool m_rotate;
	/////////////////////////////////////////////////////////////
	private void Update()
	{
		if (Player.Local.AsCrew().PrimaryDrillship?.TryGetComponentSafe<Train>() is Train drillship)
		{
			// The 2D travel position holds world x and z, so its y becomes world Z before
			// WorldToMapSpace.
			var pos = new Vector3(drillship.TravelPosition.x, 0, drillship.TravelPosition.y);
			bool sameLevel = drillship.TravelLevel == m_map.IslandLevel && drillship.IsVisibleOnSurface == m_map.Surface;
			var sprite = sameLevel ? m_drillshipSprite : m_differentLevelSprite;
			sprite.anchoredPosition = m_map.WorldToMapSpace(pos);
			if (m_rotate)
			{
				// The angle is measured from up, so a heading of (1,0) gives -90 degrees and turns
				// the sprite to point right.
				sprite.transform.rotation = Quaternion.Euler(0, 0, Vector2.SignedAngle(Vector2.up, drillship.TravelHeading));
			}
			m_drillshipSprite.gameObject.SetActive(sameLevel);
			m_differentLevelSprite.gameObject.SetActive(!sameLevel);
		}
		else
		{
			m_drillshipSprite.gameObject.SetActive(false);
			m_differentLevelSprite.gameObject.SetActive(false);
		}
	}
}
