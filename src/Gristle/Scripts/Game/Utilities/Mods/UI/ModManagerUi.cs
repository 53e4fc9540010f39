/*
 * Drives the mod manager screen. It fills the shared WorkshopBaseUi list with subscribed Workshop
 * items that match the selected category tag, adds local and editor mods where allowed, and on
 * Apply hands the selection to a ModResolverUi. Refresh(bool) runs every frame and reloads
 * SubscribedItems and LocalMods only when the Steam subscription count or the upload count
 * changes, or when a caller forces it. Download, install, overlay-closed and upload-finished
 * events all force a reload. OnEnable seeds SelectedMods from the active mods and selects the Mod
 * category before the first forced refresh.
 */
using Steamworks;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModManagerUi : MonoBehaviour
{
	/// <summary>
	/// Holds both the displayed pairs and the selection. RefreshUI clears and rebuilds Items but
	/// never touches SelectedMods, so selections survive category switches.
	/// </summary>
	[NotNull, SerializeField] private WorkshopBaseUi m_listUi = null;
	/// <summary>
	/// Every listed Workshop item must carry all of these tags, on top of the selected category
	/// tag.
	/// </summary>
	[NotNull, SerializeField] private string[] m_includeTags = EmptyArray<string>.Value;
	[NotNull, SerializeField] private string[] m_excludeTags = EmptyArray<string>.Value;
	[NotNull, SerializeField] private ModResolverUi m_resolverPrefab = null;

	private Callback<DownloadItemResult_t> m_downloadCallback = null;
	private Callback<ItemInstalled_t> m_installCallback = null;
	/// <summary>
	/// Last observed counts, compared every frame in Refresh(bool). Any difference triggers a full
	/// reload.
	/// </summary>
	private uint m_subscribeCount = 0;
	private int m_uploadCount = WorkshopUpload.Uploads.Count;

	private string m_selectedTag = null;
	private bool m_showLocal = false;

	/// <summary>
	/// Registered in Awake and disposed in OnDestroy, so it stays live while the object is
	/// disabled, unlike the download and install callbacks.
	/// </summary>
	private Callback<GameOverlayActivated_t> m_overlayCallback = null;
	private Callback<GameOverlayActivated_t>.DispatchDelegate m_overlayCallbackDelegate = null;
	/// <summary>
	/// Static so that the static OnModUploaded can reach every enabled manager instance.
	/// </summary>
	private static event Action ModsUpdated;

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
		m_downloadCallback = new Callback<DownloadItemResult_t>(OnDownload);
		m_installCallback = new Callback<ItemInstalled_t>(OnInstall);

		ModsUpdated += OnModsUpdated;

		// Resets the selection to the currently active mods on each enable, which discards choices
		// that were never applied.
		m_listUi.SelectedMods.Clear();
		foreach (var mod in ModManager.ActiveMods)
		{
			m_listUi.SelectedMods.Add(mod.Id);
		}

		SubscribedItems.Changed += OnSubscribedItemsChanged;

		// DisplayMods redraws with whatever data is cached; the forced Refresh that follows
		// reloads the sources and redraws again.
		DisplayMods();
		Refresh();
	}

	private void OnDisable ()
	{
		ModsUpdated -= OnModsUpdated;
		m_downloadCallback.Dispose();
		m_installCallback.Dispose();

		SubscribedItems.Changed -= OnSubscribedItemsChanged;
	}

	private void Update ()
	{
		Refresh(false);
	}

	public void Refresh ()
	{
		Refresh(true);
	}

	public void Refresh (bool force)
	{
		// Without Steam the count stays 0, so only upload changes or a forced call trigger
		// reloads.
		uint currentCount = Steam.IsInitialized ? SteamUGC.GetNumSubscribedItems() : 0u;
		int currentUploadCount = WorkshopUpload.Uploads.Count;
		if (force || m_subscribeCount != currentCount || m_uploadCount != currentUploadCount)
		{
			m_subscribeCount = currentCount;
			m_uploadCount = currentUploadCount;

			SubscribedItems.Refresh();
			LocalMods.Refresh();
			RefreshUI();
		}
	}

	public void DisplayMods ()
	{
		// The tag must match a Workshop tag exactly. Only this category also lists local mods.
		m_selectedTag = "Mod";
		m_showLocal = true;
		RefreshUI();
	}

	public void DisplayPaintjobs ()
	{
		m_selectedTag = "Paint job";
		m_showLocal = false;
		RefreshUI();
	}

	public void DisplayBlueprints ()
	{
		m_selectedTag = "Drillships";
		m_showLocal = false;
		RefreshUI();
	}

	public void DisplayDecals ()
	{
		m_selectedTag = "Decals";
		m_showLocal = false;
		RefreshUI();
	}

	private void OnDownload (DownloadItemResult_t param)
	{
		// Events for other app ids are ignored.
		if (param.m_unAppID.m_AppId == 951440u)
		{
			Refresh();
		}
	}

	private void OnInstall (ItemInstalled_t param)
	{
		if (param.m_unAppID.m_AppId == 951440u)
		{
			Refresh();
		}
	}

	public static void PublishMod (WorkshopItem item)
	{
		Debug.Log("Publishing mod: " + item.ToString());

		// Items that are not local are only logged and never uploaded.
		if (item.IsLocal)
		{
			var upload = WorkshopUtils.CreateUpload(item, "Generic update");
			upload.Description = null;

			LocalMods.Upload(upload, null, OnModUploaded);
		}
	}

	private static void OnModUploaded (LocalMods.UpdateInfo info)
	{
		Debug.Log($"Mod {info.Upload.Title}, {info.Result.m_nPublishedFileId.m_PublishedFileId}, {info.Upload.ContentPath} upload finished with result: {info.Result.m_eResult}");
		// Every enabled manager refreshes through OnModsUpdated, whatever the upload result.
		ModsUpdated?.Invoke();

		// Handle agreement request
		if (info.Result.m_nPublishedFileId != PublishedFileId_t.Invalid &&
			info.Result.m_bUserNeedsToAcceptWorkshopLegalAgreement)
		{
			var screenPrefab = GlobalConfig<WorkshopAgreementScreenUi>.Value;
			var screen = MainMenuManager.Instance.Open(screenPrefab.GetComponent<UiScreen>());
			if (screen.TryGetComponent(out WorkshopAgreementScreenUi agreementScreen))
			{
				agreementScreen.WorkshopItemId = info.Result.m_nPublishedFileId.m_PublishedFileId;
			}
		}
	}

	private void OnModsUpdated ()
	{
		Refresh();
	}

	public void Apply ()
	{
		// Keeps only valid ids that are found in the currently displayed Items. Selected mods
		// hidden by the current category filter, for example while paint jobs are shown, are
		// therefore dropped from the resolve.
		var mods = new System.Collections.Generic.List<ModId>();
		foreach (var selectedMod in m_listUi.SelectedMods)
		{
			if (selectedMod.IsValid && TryFindItem(selectedMod, out var item))
			{
				mods.Add(selectedMod);
			}
		}

		MainMenuManager.Instance.Open(m_resolverPrefab.GetComponent<UiScreen>())
			.GetComponentInChildren<ModResolverUi>().BeginResolve(mods, string.Empty, ModsUnchanged);
	}

	private void ModsUnchanged ()
	{
		Debug.Log("Mods unchanged");
	}

	/// <summary>
	/// Linear search over the displayed pairs. In each pair the Workshop side is checked before the
	/// local side, and the first match wins. If nothing matches, item is left at its default value.
	/// </summary>
	public bool TryFindItem (ModId id, out WorkshopItem item)
	{
		for (int i = 0; i < m_listUi.Items.Count; i++)
		{
			var selected = m_listUi.Items[i];
			if (selected.WorkshopItem.ModId == id)
			{
				item = selected.WorkshopItem;
				return true;
			}
			else if (selected.LocalItem.ModId == id)
			{
				item = selected.LocalItem;
				return true;
			}
		}

		item = default;
		return false;
	}

	private void OnOverlayChanged (GameOverlayActivated_t param)
	{
		// Needed because this callback also fires while the screen is disabled.
		if (isActiveAndEnabled && param.m_bActive == 0) // Overlay closed, refresh
		{
			Refresh();
		}
	}

	private void OnSubscribedItemsChanged ()
	{
		RefreshUI();
	}

	public void RefreshUI ()
	{
		// The rebuild order is: filtered subscribed items, local mods merged into them, editor
		// mods, then sort and redraw.
		m_listUi.Items.Clear();
		foreach (var wsItem in SubscribedItems.Items)
		{
			// With the tag Mod, include [X] and exclude [Y], an item tagged Mod,X passes and one
			// tagged Mod,X,Y is rejected.
			if (wsItem.HasTag(m_selectedTag) &&
				wsItem.HasAllTags(m_includeTags) &&
				!wsItem.HasAnyTag(m_excludeTags))
			{
				m_listUi.Add(wsItem, default);
			}
		}

		if (m_showLocal)
		{
			foreach (var wsItem in LocalMods.Mods)
			{
				// Merges into the pair with the same Workshop id, or adds a local-only pair.
				m_listUi.AddLocalVariant(wsItem);
			}
		}

		// Add editor mods.
		if (Application.isEditor)
		{
			// In the editor, each active mod is added as a separate local-only entry, even if it
			// is already listed.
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

		// Sorting must happen before the redraw, because the redraw enumerates Items in their
		// stored order.
		m_listUi.Items.Sort(ModComparer.Instance);
		m_listUi.RefreshUI();
	}
}
