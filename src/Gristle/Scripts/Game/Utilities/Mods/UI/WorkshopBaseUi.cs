/*
 * Holds the item pairs and selected mod ids that the list screens fill and read, and draws the
 * pairs into a container through TemplateCollection. Owners clear Items, add pairs, sort, and then
 * call RefreshUI. The selection is stored separately and survives rebuilds of Items. The class
 * also offers Steam actions: opening the Workshop page, queuing downloads for listed Workshop
 * items, and restarting with an empty mod configuration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

/// <summary>
/// Base UI for displaying workshop items or mods.
/// </summary>
public class WorkshopBaseUi : MonoBehaviour
{
	[NotNull, SerializeField] private RectTransform m_container = null;
	[SerializeField] private UnityEvent m_refresh = null;

	/// <summary>
	/// In each pair either side may be default: Workshop-only, local-only, or both when a local mod
	/// matches a subscription.
	/// </summary>
	private readonly List<ItemPair> m_items = new List<ItemPair>(16);
	private readonly List<ModId> m_selectedMods = new List<ModId>();

	/// <summary>
	/// Items being displayed. Call methods to add/remove.
	/// </summary>
	public List<ItemPair> Items => m_items;
	/// <summary>
	/// Selected mods.
	/// </summary>
	public List<ModId> SelectedMods => m_selectedMods;

	public void Add (WorkshopItem workshopItem, WorkshopItem localItem)
	{
		var item = new ItemPair();
		item.WorkshopItem = workshopItem;
		item.LocalItem = localItem;
		m_items.Add(item);
	}

	/// <summary>
	/// Add a local item. If the same item is already in the list, the
	/// workshop item's local variant will be set.
	/// </summary>
	public void AddLocalVariant (WorkshopItem localItem)
	{
		// Local items with id 0 are never merged and always get their own pair.
		if (localItem.Id != 0ul)
		{
			// Find matching steam workshop item for this local item
			for (int i = m_items.Count - 1; i >= 0; i--)
			{
				var item = m_items[i];
				if (item.WorkshopItem.Id == localItem.Id)
				{
					item.LocalItem = localItem;
					// ItemPair is a struct, so the modified copy must be written back into the
					// list.
					m_items[i] = item;
					return;
				}
			}
		}

		Add(default, localItem);
	}

	public void SetSelectedMods (System.Collections.Generic.ArrayReader<ModId> mods)
	{
		m_selectedMods.Clear();
		foreach (var mod in mods)
		{
			m_selectedMods.Add(mod);
		}
	}

	public void ClearSelected ()
	{
		m_selectedMods.Clear();
	}

	public void SetSelected (ModId id, bool isSelected)
	{
		if (!isSelected)
		{
			// Removes only the first occurrence. Adding through this method never creates
			// duplicates.
			m_selectedMods.Remove(id);
		}
		else if (!m_selectedMods.Contains(id))
		{
			m_selectedMods.Add(id);
		}
	}

	public bool IsSelected (ModId modId)
	{
		return m_selectedMods.Contains(modId);
	}

	public void Refresh ()
	{
		m_refresh.Invoke();
	}

	public void OpenWorkshopOverlay ()
	{
		if (Steam.IsInitialized && Steamworks.SteamUtils.IsOverlayEnabled())
		{
			Steamworks.SteamFriends.ActivateGameOverlayToWebPage(string.Format("https://steamcommunity.com/app/{0}/workshop/", 951440u));
		}
		else
		{
			Application.OpenURL(string.Format("https://steamcommunity.com/app/{0}/workshop/", 951440u));
		}
	}

	public void UpdateAll ()
	{
		if (Steam.IsInitialized)
		{
			foreach (var item in m_items)
			{
				// Local-only pairs have id 0 and are skipped.
				if (item.WorkshopItem.Id != 0ul)
				{
					Steamworks.SteamUGC.DownloadItem(new Steamworks.PublishedFileId_t(item.WorkshopItem.Id), false);
				}
			}
		}
	}

	public void ClearMods (string commandLineArgs)
	{
		// Restarts with an empty configuration, which disables all mods.
		ModManager.RestartWithConfiguration(ModConfig.Empty, commandLineArgs);
	}

	public void RefreshUI ()
	{
		// Passes this object as context and enumerates the pairs in their current order.
		TemplateCollection.Ensure<object, ItemPair, List<ItemPair>.Enumerator>(m_container.gameObject, null, this, m_items.GetEnumerator(), HideFlags.DontSave);
	}

	public struct ItemPair
	{
		public WorkshopItem WorkshopItem;
		public WorkshopItem LocalItem;
	}
}
