/*
 * Shows ore deposit markers for the level the map displays. Each frame LoadDeposits queries the
 * deposit lookup over a square around the reveal origin and trims the result to a circle. Update
 * then sizes the container to that result and fills each child's icon, yield tooltip, travel
 * target and map position.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class MapMarkersDepositsUi : MonoBehaviour
{
	/////////////////////////////////////////////////////////////
	[NotNull][SerializeField] private MapUi m_map;
	[NotNull][SerializeField] private RectTransform m_markerContainer;
	[NotNull][SerializeField] private RectTransform m_markerTemplate;
	/////////////////////////////////////////////////////////////
	private StringBuilder m_text = new StringBuilder();
	private List<DepositLocationLookup.Element> m_deposits = new List<DepositLocationLookup.Element>(64);
	/////////////////////////////////////////////////////////////
	private void Update()
	{
		using var __ = m_deposits.Temporary();
		LoadDeposits(m_map.IslandLevel, m_map.Surface, m_deposits);

		// Children 0..Count-1 are read below, so this count sets how many markers get filled.
		m_markerContainer.gameObject.Ensure(m_markerTemplate.gameObject, m_deposits.Count);

		int childI = 0;
		foreach (var deposit in m_deposits)
		{
			var child = (RectTransform) m_markerContainer.GetChild(childI++);

			if (child.gameObject.TryGetComponentInChildren(out Image image))
			{
				image.overrideSprite = deposit.Deposit.Ore.Icon;
			}
				
			if (child.gameObject.TryGetComponentInChildren(out TooltipText tooltip))
			{
				// Builds text such as "12x " followed by the ore name, reusing one StringBuilder.
				m_text.Clear()
					.Concat(deposit.Deposit.Yield)
					.Append("x ")
					.Append(deposit.Deposit.Ore.Name);
				tooltip.SetText(m_text);
			}
			
			if (child.gameObject.TryGetComponentSafe(out TravelTargetUi travelTarget))
			{
				// Deposits that are not train targets clear the travel target.
				travelTarget.Target = deposit.Deposit.TryCast(out ITrainTarget trainTarget) ? trainTarget : null;
			}

			child.anchoredPosition = m_map.WorldToMapSpace(deposit.Deposit.transform.position);
		}
	}

	private static void LoadDeposits(int level, bool surface, List<DepositLocationLookup.Element> results)
	{
		var surfaceReveal = Player.Local.TryGetComponentSafe<SurfaceMapReveal>();
		var boardedDrillship = Player.Local.TryGetComponentSafe<BoardedDrillship>();
		var drillship = boardedDrillship.TrainWagons != null ? boardedDrillship.TrainWagons.Train : null;
		float drillShipRadarRadius = drillship != null ? drillship.Upgrades.Radar : 0.0f;
		
		// Surface deposits show only for the level the surface reveal is on, and underground ones
		// only for the boarded drillship's travel level. Otherwise nothing is added.
		if (surface && surfaceReveal.CurrentIslandLevel != level)
		{
			return;
		}

		if (!surface)
		{
			if (drillship == null || drillship.TravelLevel != level)
			{
				return;
			}
		}

		// The surface uses the reveal's position and radius, and underground uses the drillship's
		// travel position and radar radius.
		var lookupOrigin = surface ? surfaceReveal.transform.position.GetXZ() : drillship.TravelPosition;
		float lookupDistance = surface ? surfaceReveal.Radius : drillShipRadarRadius;
		
		DepositLocationLookup.Instance.Get(
			lookupOrigin - Vector2.one * lookupDistance,
			lookupOrigin + Vector2.one * lookupDistance,
			results);
		
		// Filter results from quad results to only compatible ones.
		for (int i = results.Count - 1; i >= 0; i--)
		{
			// Walking backwards means a removal at i never skips an element still to be checked.
			if (!IsVisible(results[i], level, surface, lookupOrigin, lookupDistance))
			{
				results.RemoveAtFast(i);
			}
		}
	}

	/// <summary>
	/// The box query is square, so its corners need this circle test. For origin (10,10) and radius
	/// 5 the box is (5,5)-(15,15), yet (14,14) lies at squared distance 32 &gt; 25 and is dropped.
	/// </summary>
	private static bool IsVisible(DepositLocationLookup.Element element, int level, bool surface, Vector2 lookupOrigin, float lookupDistance)
	{
		// Filter inactive markers.
		if (!element.Deposit.isActiveAndEnabled)
		{
			return false;
		}

		if (!element.Deposit.ContainsOre)
		{
			return false;
		}
			
		// Filter by map level.
		if (surface != element.IsSurface || element.IslandLevel != level)
		{
			return false;
		}

		// Filter by radar radius.
		if (Vector2.SqrMagnitude(element.Position - lookupOrigin) > lookupDistance * lookupDistance)
		{
			return false;
		}

		return true;
	}
}
