/*
 * Fills a WorkshopBaseUi with subscribed Workshop items and/or local mods according to serialized
 * switches, then sorts and redraws it. Refresh reloads the enabled sources before rebuilding.
 * SubscribedItems.Changed and overlay-closed events also trigger rebuilds. The loading properties
 * report SubscribedItems progress only when Workshop items are included; otherwise they report no
 * loading, zero pages and full progress.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// UI for a list of workshop items.
/// </summary>
public class WorkshopItemListUi : MonoBehaviour
{
	// Root UI, implements list items
	[NotNull, SerializeField] private WorkshopBaseUi m_listUi = null;

	[SerializeField] private bool m_includeWorkshopItems = true;
	[SerializeField] private bool m_includeLocalMods = false;
	[NotNull, SerializeField] private string[] m_includeTags = EmptyArray<string>.Value;
	[NotNull, SerializeField] private string[] m_excludeTags = EmptyArray<string>.Value;
	/// <summary>
	/// When set, only mods that ModComparer reports as active are listed. Editor mods are not
	/// affected.
	/// </summary>
	[SerializeField] bool m_onlyActive = false;
	/// <summary>
	/// When false, items tagged with a blueprint category are hidden.
	/// </summary>
	[SerializeField] bool m_includeBlueprints = false;

	/// <summary>
	/// Live from Awake to OnDestroy, which is why OnOverlayChanged checks isActiveAndEnabled.
	/// </summary>
	private Callback<GameOverlayActivated_t> m_overlayCallback = null;
	private Callback<GameOverlayActivated_t>.DispatchDelegate m_overlayCallbackDelegate = null;

	public bool IsLoading => m_includeWorkshopItems == false ? false : SubscribedItems.IsLoading;
	public int ItemRequestQueueSize => m_includeWorkshopItems == false ? 0 : SubscribedItems.ItemRequestQueueSize;
	public int PendingPageCount => m_includeWorkshopItems == false ? 0 : SubscribedItems.PendingPageCount;
	public int TotalPageCount => m_includeWorkshopItems == false ? 0 : SubscribedItems.TotalPageCount;
	public float Progress => m_includeWorkshopItems == false ? 1f : SubscribedItems.Progress;

	public bool IncludeWorkshopItems { get => m_includeWorkshopItems; set => m_includeWorkshopItems = value; }
	public bool IncludeLocalMods { get => m_includeLocalMods; set => m_includeLocalMods = value; }

	private void Awake ()
	{
		m_overlayCallbackDelegate = OnOverlayChanged;
		m_overlayCallback = new Callback<GameOverlayActivated_t>(m_overlayCallbackDelegate);
	}

	private void OnDestroy ()
	{
		m_overlayCallback.Dispose();
		m_overlayCallback = null;
	}

	private void OnEnable ()
	{
		SubscribedItems.Changed += OnSubscribedItemsChanged;
		Refresh();
	}

	private void OnDisable ()
	{
		SubscribedItems.Changed -= OnSubscribedItemsChanged;
	}

	private void OnOverlayChanged (GameOverlayActivated_t param)
	{
		if (isActiveAndEnabled && param.m_bActive == 0) // Overlay closed, refresh
		{
			Refresh();
		}
	}

	public void Refresh ()
	{
		if (m_includeLocalMods)
		{
			LocalMods.Refresh();
		}
		if (m_includeWorkshopItems)
		{
			SubscribedItems.Refresh();
		}
		RefreshUI();
	}

	private void OnSubscribedItemsChanged ()
	{
		// Local-only lists ignore Workshop changes.
		if (m_includeWorkshopItems)
		{
			RefreshUI();
		}
	}

	public void RefreshUI ()
	{
		m_listUi.Items.Clear();

		if (m_includeWorkshopItems)
		{
			// An item tagged with any of these three tags is treated as a blueprint. For example,
			// an item tagged Decals is hidden here unless m_includeBlueprints is set.
			var blueprintTags = new string[] { "Decals", "Paint job", "Drillships" };

			foreach (var wsItem in SubscribedItems.Items)
			{
				if (m_includeBlueprints || !wsItem.HasAnyTag(blueprintTags))
				{
					if (wsItem.HasAllTags(m_includeTags) &&
						!wsItem.HasAnyTag(m_excludeTags))
					{
						if (!m_onlyActive || ModComparer.Instance.IsModActive(wsItem.ModId))
						{
							m_listUi.Add(wsItem, default);
						}
					}
				}
			}
		}

		if (m_includeLocalMods)
		{
			// Local mods skip the tag filters and are merged into matching Workshop pairs.
			foreach (var wsItem in LocalMods.Mods)
			{
				if (!m_onlyActive || ModComparer.Instance.IsModActive(wsItem.ModId))
				{
					m_listUi.AddLocalVariant(wsItem);
				}
			}
		}

		// Add editor mods.
		if (Application.isEditor)
		{
			// Editor mods are added whatever the source switches or m_onlyActive say.
			foreach (var modData in ModManager.ActiveMods)
			{
				var item = default(WorkshopItem);
				item.Title = modData.Id.DebugName;
				item.Description = "-- EDITOR MOD --";
				item.Id = modData.Id.Id;
				item.LocalDir = modData.Id.LocalDir;
				item.Version = modData.Version;
				item.Path = modData.Path;
				m_listUi.Add(default, item);
			}
		}

		// Sorting must happen before the redraw, which draws Items in list order.
		m_listUi.Items.Sort(ModComparer.Instance);
		m_listUi.RefreshUI();
	}
}
