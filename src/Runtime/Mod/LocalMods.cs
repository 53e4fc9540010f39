/*
 * Builds the WorkshopItem list from the subfolders of a "LocalMods" directory in persistent data.
 * Upload passes work to WorkshopUpload and wraps the Steam completion result in an UpdateInfo for
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class LocalMods
{
	private static List<WorkshopItem> m_mods = new List<WorkshopItem>(4);

	public static readonly string RootDir = Path.Combine(Application.persistentDataPath, "LocalMods");


	public static ListReader<WorkshopItem> Mods => m_mods;


	public static void Refresh()
	{
		// Preview textures are native Unity objects, so they are destroyed before the list is
		// cleared and rebuilt.
		foreach (var mod in m_mods)
		{
			if (mod.Preview != null)
				UnityEngine.Object.DestroyImmediate(mod.Preview);
		}

		m_mods.Clear();
		if (Directory.Exists(RootDir))
		{
			foreach (string dir in Directory.GetDirectories(RootDir))
			{
				var dirInfo = new DirectoryInfo(dir);
				var item = WorkshopItem.Empty;
				item.LocalDir = "/" + dirInfo.Name;
				item.Title = dirInfo.Name;
				item.Path = dir;
				item.Id = WorkshopUtils.ReadInfoFile(dir, out var modifiedTime);
				// When ReadInfoFile returns a positive ID, the version is the info file's modified
				// time in Unix seconds; otherwise it is 0. InstalledVersion is set to the same
				// value.
				item.Version = item.Id > 0 ? ((DateTimeOffset)modifiedTime).ToUnixTimeSeconds() : 0;
				item.InstalledVersion = item.Version;
				// The manifest title replaces the folder name only when it is non-empty, and tags
				// are set only in that case.
				if (ModUtils.TryLoadManifest(dir, out var manifest) && !string.IsNullOrEmpty(manifest.Title))
				{
					item.Title = manifest.Title;
					item.Tags = ModUtils.CreateTags("Mod", manifest.MultiplayerMode, manifest.Tags);
				}

				try
				{
					var preview = WorkshopUtils.GetThumbPath(dir);
					if (preview != null)
					{
						// The 4x4 size is replaced when LoadImage decodes the file. A read or
						// decode failure is logged, and the item is still added without a preview.
						var previewTex = new Texture2D(4, 4);
						previewTex.LoadImage(File.ReadAllBytes(preview));
						item.Preview = previewTex;
					}
				}
				catch
				{
					Debug.Log("Error loading local mod preview file: " + item.Title);
				}

				m_mods.Add(item);
			}
		}
	}


	public static void Upload(WorkshopItemUpload upload, Action<Steamworks.UGCUpdateHandle_t, Steamworks.PublishedFileId_t> itemUpdateCallback,
		Action<UpdateInfo> finishedCallback)
	{
		// If the content folder is missing, the method returns without calling either callback.
		if (!Directory.Exists(upload.ContentPath))
			return;

		var dispatchCallback = new Steamworks.CallResult<Steamworks.SubmitItemUpdateResult_t>.APIDispatchDelegate((param, ioFail) =>
			OnUploadFinished(upload, finishedCallback, param, ioFail));
		WorkshopUpload.Upload(upload, itemUpdateCallback, dispatchCallback);
	}

	private static void OnUploadFinished(WorkshopItemUpload upload, Action<UpdateInfo> finishedCallback, Steamworks.SubmitItemUpdateResult_t param, bool ioFail)
	{
		finishedCallback.Invoke(new UpdateInfo { Result = param, IOFail = ioFail, Upload = upload });
	}


	public struct UpdateInfo
	{
		public Steamworks.SubmitItemUpdateResult_t Result;
		public WorkshopItemUpload Upload;
		public bool IOFail;
	}
}
