/*
 * Each frame, this collects other drillships that are visible on the surface at the map's level
 * and that lie within the radar range of the boarded drillship or the vision range of the player's
 * surface reveal. It then sizes the marker container to that count and sets the sprite, tooltip
 * and position of each child by index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MapMarkersDrillshipsUi : MonoBehaviour 
{
	/////////////////////////////////////////////////////////////
	[NotNull][SerializeField] private MapUi m_map;
	[NotNull][SerializeField] private RectTransform m_markerContainer;
	[NotNull][SerializeField] private RectTransform m_markerTemplate;
	[SerializeField, Tooltip("Radius around the character in which the drillships are visible on the surface.")]
	private float m_visionRadius = 400f;
	/////////////////////////////////////////////////////////////
	private List<Train> m_drillships = new List<Train>(32);
	/////////////////////////////////////////////////////////////
	private void Update()
	{
		// The `using` declaration ties `Temporary()` to the end of this `Update` call.
		using var __ = m_drillships.Temporary();
		var surfaceReveal = Player.Local.TryGetComponentSafe<SurfaceMapReveal>();
		var boardedDrillship = Player.Local.TryGetComponentSafe<BoardedDrillship>();
		var myDrillship = Player.Local.AsCrew().PrimaryDrillship;
		
		var drillship = boardedDrillship.TrainWagons != null ? boardedDrillship.TrainWagons.Train : null;
		// The radius is zero when not boarded, but the radar branch also checks that `drillship`
		// is not null, so it is skipped.
		float drillShipRadarRadius = drillship != null ? drillship.Upgrades.Radar : 0.0f;
		foreach (Drillship otherDrillship in TrackingHandler<Drillship>.Instances)
		{
			// Does not show own drillship
			if (myDrillship?.gameObject == otherDrillship.gameObject)
			{
				continue;
			}
			
			if (otherDrillship.TryGetComponentSafe(out Train train) && train.IsVisibleOnSurface && train.TravelLevel == m_map.IslandLevel)
			{
				// Filter by "radar radius"
				if (drillship != null && (train.TravelPosition - drillship.TravelPosition).sqrMagnitude < (drillShipRadarRadius*drillShipRadarRadius) && train.TravelLevel == drillship.TravelLevel)
				{
					m_drillships.Add(train);
				}
				
				// Filter by vision (on the surface) radius
				else if ((train.TravelPosition - surfaceReveal.transform.position.GetXZ()).sqrMagnitude < (m_visionRadius*m_visionRadius) && (train.TravelLevel == surfaceReveal.CurrentIslandLevel))
				{
					m_drillships.Add(train);
				}
			}
		}
		
		// Children are matched to drillships by index, so the container must hold exactly `Count`
		// marker children.
		m_markerContainer.gameObject.Ensure(m_markerTemplate.gameObject, m_drillships.Count);

		int childI = 0;
		foreach (var markedDrillship in m_drillships)
		{
			var child = (RectTransform) m_markerContainer.GetChild(childI++);

			if (child.gameObject.TryGetComponentInChildren(out Image image))
			{
				// The sprite override is cleared when the drillship has no `DrillshipLogo`.
				image.overrideSprite = markedDrillship.TryGetComponentSafe<DrillshipLogo>() is DrillshipLogo logo ? logo.Sprite : null;
			}
				
			if (child.gameObject.TryGetComponentInChildren(out TooltipText text))
			{
				text.Text = string.Empty;
			}

			child.anchoredPosition = m_map.WorldToMapSpace(markedDrillship.transform.position);
		}
	}
}
