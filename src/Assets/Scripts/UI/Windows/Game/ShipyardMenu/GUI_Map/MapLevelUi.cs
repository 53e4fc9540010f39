/*
 * Drives the map's level selector panel, which has one toggle per surface and underground level
 * and per-level containers for the local player icon, the drillship icon and marker icons. Awake
 * wires each toggle to ShowMapLevel. OnEnable picks the starting level from the context train or
 * from the player's reveal components. Update then repositions the icons, mirrors the shown level
 * onto the toggles and rebuilds every level's marker list each frame. A selection goes either to
 * the embedded MapUi or, when a map window prefab is set, to the MapUi inside a newly opened
 * window.
 */
#nullable enable
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class MapLevelUi : MonoBehaviour
{
	/************************************************************************/
	[SerializeField] private GameWindow m_mapWindowPrefab;
	/// <summary>
	/// Index i in each toggle array is island level i, and ShowNextMapLevel relies on both arrays
	/// sharing that numbering.
	/// </summary>
	[NotNull] [SerializeField] private UnityEngine.UI.Toggle[] m_surfaceButtons = EmptyArray<UnityEngine.UI.Toggle>.Value;
	[NotNull] [SerializeField] private UnityEngine.UI.Toggle[] m_undergroundButtons = EmptyArray<UnityEngine.UI.Toggle>.Value;
	[NotNull] [SerializeField] private MapUi m_mapUi;
	[NotNull] [SerializeField] private GameObject[] m_surfaceContainers = EmptyArray<GameObject>.Value;
	[NotNull] [SerializeField, FormerlySerializedAs("m_markerContainers")] private GameObject[] m_surfaceMarkerContainers = EmptyArray<GameObject>.Value;
	[NotNull] [SerializeField] private GameObject[] m_undergroundContainers = EmptyArray<GameObject>.Value;
	[NotNull] [SerializeField] private GameObject[] m_undergroundMarkerContainers = EmptyArray<GameObject>.Value;
	[NotNull] [SerializeField] private GameObject m_drillshipIcon;
	[NotNull] [SerializeField] private GameObject m_playerIcon;
	[NotNull] [SerializeField] private GameObject m_markerTemplate;
	[NotNull] [SerializeField] private Sprite m_otherPlayer;
	/************************************************************************/
	private UiContext m_context;
	private List<MarkerInfo> m_markers = new List<MarkerInfo>(32);
	private Train? m_train;
	/************************************************************************/
	private struct MarkerInfo
	{
		public Sprite Icon;
		public string Tooltip;
	}
	/************************************************************************/
	private void Awake()
	{
		m_context = GetComponentInParent<UiContext>();
		
		for (int i = 0; i < m_surfaceButtons.Length; i++)
		{
			// Copied into a local so each listener captures its own index rather than the shared
			// loop variable.
			int level = i;
			m_surfaceButtons[i].onValueChanged.AddListener((v) =>
			{
				if (v) ShowMapLevel(level, true);
			});
		}
		for (int i = 0; i < m_undergroundButtons.Length; i++)
		{
			int level = i;
			m_undergroundButtons[i].onValueChanged.AddListener((v) =>
			{
				if (v) ShowMapLevel(level, false);
			});
		}
	}

	private void OnEnable()
	{
		// The starting level is chosen in this order: the context train (underground), then a
		// surface reveal whose level is 0 or more (surface), then the underground reveal's train
		// (underground), and otherwise level 0 on the surface.
		m_train = m_context.Context != null ? m_context.Context.GetComponentInParent<Train>() : null;
		if (m_train != null)
		{
			m_mapUi.IslandLevel = m_train.TravelLevel;
			m_mapUi.Surface = false;
		}
		else if (Player.Local.TryGetComponentSafe(out SurfaceMapReveal surfaceReveal) && surfaceReveal.CurrentIslandLevel >= 0)
		{
			m_mapUi.IslandLevel = surfaceReveal.CurrentIslandLevel;
			m_mapUi.Surface = true;
		}
		else if (Player.Local.TryGetComponentSafe(out UndergroundMapReveal undergroundReveal) && undergroundReveal.CurrentTrain != null)
		{
			m_mapUi.IslandLevel = undergroundReveal.CurrentTrain.TravelLevel;
			m_mapUi.Surface = false;
		}
		else
		{
			m_mapUi.IslandLevel = 0;
			m_mapUi.Surface = true;
		}
	}

	private void Update()
	{
		var player = Player.Local;
		int playerLevel = player.TryGetComponentSafe(out ZoneDetector detector) ? Island.Current.Levels.GetIslandLevel(detector.PrimaryZone) : -1;
		m_playerIcon.SetActive(playerLevel >= 0);
		if (playerLevel >= 0)
		{
			m_playerIcon.transform.SetParent(m_surfaceContainers[playerLevel].transform);
			m_playerIcon.transform.SetAsLastSibling();
		}
		// The context train found in OnEnable takes precedence over the player's primary
		// drillship.
		var drillship = m_train ?? player.AsCrew().PrimaryDrillship?.TryGetComponentSafe<Train>();
		m_drillshipIcon.SetActive(drillship != null);
		if (drillship != null)
		{
			// The drillship icon goes into the surface or underground column, depending on where
			// the train is visible, at its travel level.
			var containers = drillship.IsVisibleOnSurface ? m_surfaceContainers : m_undergroundContainers;
			m_drillshipIcon.transform.SetParent(containers[drillship.TravelLevel].transform);
			m_drillshipIcon.transform.SetAsLastSibling();
		}

		// With a window prefab the toggles only launch the window: all of them are forced off each
		// frame, so a click opens the window and the toggle resets on the next Update.
		bool showSelection = m_mapWindowPrefab == null;
		for (int i = 0; i < m_surfaceButtons.Length; i++)
		{
			m_surfaceButtons[i].isOn = showSelection && m_mapUi.IslandLevel == i && m_mapUi.Surface;
		}
		for (int i = 0; i < m_undergroundButtons.Length; i++)
		{
			m_undergroundButtons[i].isOn = showSelection && m_mapUi.IslandLevel == i && !m_mapUi.Surface;
		}

		UpdateMarkers(m_surfaceMarkerContainers, true);
		UpdateMarkers(m_undergroundMarkerContainers, false);
	}
	
	public void ShowNextMapLevel(int offset)
	{
		if (m_mapUi != null)
		{
			// Surface and underground levels interleave into one index. Level 1 underground is
			// 1*2+1 = 3, and an offset of +1 gives 4, which is level 2 on the surface.
			int levelIndex = m_mapUi.IslandLevel * 2 + (m_mapUi.Surface ? 0 : 1);
			// The upper bound uses the longer toggle array, so with 3 surface and 2 underground
			// buttons the index stays within 0..5.
			levelIndex = Mathf.Clamp(levelIndex + offset, 0, Mathf.Max(m_surfaceButtons.Length, m_undergroundButtons.Length) * 2 - 1);
			ShowMapLevel(levelIndex / 2, levelIndex % 2 == 0);
		}
	}
	
	private void UpdateMarkers(GameObject[] containers, bool isSurface)
	{
		var player = Player.Local;
		for (int levelIndex = 0; levelIndex < containers.Length; levelIndex++)
		{
			using var __ = m_markers.Temporary();
			
			// Add map markers
			foreach (var marker in TrackingHandler<IMapMarker>.Instances)
			{
				var data = marker.Data;
				// Only markers that flag themselves for the level panel are listed here.
				if (data.IsOnLevel(levelIndex, isSurface) && data.MapLevelPanel)
				{
					m_markers.Add(new MarkerInfo { Icon = data.Icon, Tooltip = data.Tooltip });
				}
			}
			
			// Add other player locations
			foreach (var otherPlayer in Player.Players)
			{
				// Other players appear only in surface columns, at the level their primary zone
				// maps to. The local player is skipped because it has its own icon.
				if (otherPlayer.gameObject != player
				 && isSurface
				 && otherPlayer.TryGetComponentSafe(out ZoneDetector otherDetector)
				 && Island.Current.Levels.GetIslandLevel(otherDetector.PrimaryZone) == levelIndex)
				{
					m_markers.Add(new MarkerInfo { Icon = m_otherPlayer, Tooltip = otherPlayer.Name });
				}
			}
			
			// Update UI
			var container = containers[levelIndex];
			// The loop below reads children 0..Count-1 in order, so it relies on Ensure leaving at
			// least that many children built from the template.
			container.Ensure(m_markerTemplate.gameObject, m_markers.Count);
			int childI = 0;
			foreach (var markerInfo in m_markers)
			{
				var child = (RectTransform) container.transform.GetChild(childI++);
				child.transform.localScale = Vector3.one;

				if (child.gameObject.TryGetComponentInChildren(out Image image))
				{
					image.overrideSprite = markerInfo.Icon;
				}
				
				if (child.gameObject.TryGetComponentInChildren(out TooltipText text))
				{
					text.Text = markerInfo.Tooltip;
				}
			}
		}
	}

	private void ShowMapLevel(int level, bool surface)
	{
		var map = m_mapUi; // Keep our own if we are fullscreen
		if (m_mapWindowPrefab != null)
		{
			// The opened window's MapUi receives the level, and this panel's own map is left as it
			// was.
			map = GameWindowManager.Instance.Open(m_mapWindowPrefab, GameWindowManager.Instance.TopScreenContext).gameObject.GetComponentInChildren<MapUi>();
		}

		if (map != null)
		{
			map.SetLevel(level, surface);
		}
	}
}
