using System;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

/// <summary>
/// Helper class to download mods from Steam Workshop.
/// </summary>
public class ModDownloader : IDisposable
{
	/// <summary>Intermediate data per downloaded mod</summary>
	public class ModData
	{
		public ModId Id;
		public long RequestedVersion;
		public bool RequiredOnClients;
		public uint Version;
		public ulong Size;
		public string Path;
		public ModLoadError Error;

		public ModData(ModId id, long requestedVersion, bool requiredOnClients)
		{
			Id = id;
			RequestedVersion = requestedVersion;
			RequiredOnClients = requiredOnClients;
		}

		public ModData(ModConfig.Element element)
			: this(element.ModId, element.Version, element.RequiredOnClients)
		{
		}
	}

	/// <summary>
	/// Describes a mod that should be updated or downloaded
	/// </summary>
	public struct Input
	{
		public ulong ModId;
		public long Version;
	}

	/// <summary>Mods to be downloaded</summary>
	private Dictionary<ModId, ModData> m_lookup = new Dictionary<ModId, ModData>();

	/// <summary>Mods to be downloaded</summary>
	private HashSet<ModId> m_pendingDownload = new HashSet<ModId>();

	private ModData[] m_results;
	private Callback<DownloadItemResult_t> m_downloadCallback;

	/// <summary>All mods to be downloaded or checked for updates</summary>
	public DictionaryReader<ModId, ModData> IntermediateData => m_lookup;

	/// <summary>Ids of mods that are pending download/checking</summary>
	public HashSetReader<ModId> PendingDownload => m_pendingDownload;

	/// <summary>Results for mods that have been checked and downloaded successfully</summary>
	public ArrayReader<ModData> Results => m_results;

	/// <summary>True when all mods have been downloaded/checked</summary>
	public bool HasFinished => m_pendingDownload.Count == 0;

	public ModDownloader(ListReader<Input> mods)
	{
		m_downloadCallback = new Callback<DownloadItemResult_t>(OnDownloaded);

		m_results = new ModData[mods.Count];
		for (int i = 0; i < mods.Count; i++)
		{
			Input mod = mods[i];
			var result = new ModData(new ModId(mod.ModId), mod.Version, true);
			m_results[i] = result;
			m_lookup.Add(result.Id, result);
		}

		// Now download or update
		foreach (var mod in m_results)
		{
			if (!mod.Id.IsValid || mod.Id.IsLocal)
			{
				mod.Error = ModLoadError.InvalidId;
				continue;
			}
			Download(mod);
		}
	}

	public void Dispose()
	{
		m_downloadCallback.Dispose();
	}

	/// <summary>
	/// Downloads the given mod from Steam Workshop
	/// </summary>
	private void Download(ModData data)
	{
		var id = data.Id;
		var state = (EItemState)SteamUGC.GetItemState((PublishedFileId_t)id);
		bool isDownloading = (state & (EItemState.k_EItemStateDownloading | EItemState.k_EItemStateDownloadPending)) != 0;
		bool isInstalled = (state & EItemState.k_EItemStateInstalled) != 0;
		bool needsUpdate = (state & EItemState.k_EItemStateNeedsUpdate) != 0;
		if (isInstalled && !isDownloading && SteamUGC.GetItemInstallInfo(new PublishedFileId_t(id.Id), out var size, out string path, 512, out uint version))
		{
			if (!NeedsDownload(data.RequestedVersion, version, needsUpdate))
			{
				// No need to download again
				data.Version = version;
				data.Path = path;
				data.Size = size;
				data.Error = data.RequestedVersion != 0 && data.RequestedVersion != version ? ModLoadError.VersionNotAvailable : ModLoadError.None;
				return;
			}
		}

		// We should download this mod again
		if (!SteamUGC.DownloadItem((PublishedFileId_t)id, false))
		{
			// Failed to initiate download
			data.Error = ModLoadError.SteamDownloadItemFailed;
			Debug.LogError("SteamUGC.DownloadItem failed: " + id);
			return;
		}
		m_pendingDownload.Add(id);
	}

	/// <summary>
	/// Determines whether the mod needs to be downloaded based on current item state
	/// </summary>
	private bool NeedsDownload(long requestedVersion, uint installedVersion, bool needsUpdate)
	{
		if (requestedVersion != 0)
		{
			return installedVersion < requestedVersion;
		}
		else
		{
			return needsUpdate;
		}
	}

	/// <summary>
	/// Event handler for Steam Workshop downloads, updates intermediate data
	/// </summary>
	private void OnDownloaded(DownloadItemResult_t param)
	{
		ModId modId = (ModId)param.m_nPublishedFileId;
		if (m_pendingDownload.Remove(modId) && m_lookup.TryGetValue(modId, out ModData data))
		{
			if (param.m_eResult == EResult.k_EResultOK && SteamUGC.GetItemInstallInfo(param.m_nPublishedFileId, out ulong size, out string path, 512, out uint version))
			{
				if (data.RequestedVersion == 0 || data.RequestedVersion == version)
				{
					data.Version = version;
					data.Path = path;
					data.Size = size;
				}
				else
				{
					data.Error = ModLoadError.VersionNotAvailable;
				}
			}
			else if (param.m_eResult == EResult.k_EResultFileNotFound)
			{
				data.Error = ModLoadError.WorkshopItemDeleted;
			}
			else if (param.m_eResult == EResult.k_EResultAccessDenied)
			{
				data.Error = ModLoadError.WorkshopItemAccessDenied;
			}
			else
			{
				data.Error = ModLoadError.NotInstalled;
				Debug.LogError($"SteamUGC.DownloadItem failed: {modId.Id}, {param.m_eResult}");
			}
		}
	}
}
