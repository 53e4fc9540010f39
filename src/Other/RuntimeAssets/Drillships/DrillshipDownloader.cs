/*
 * Keeps the local drillships folder in step with the user's subscribed workshop items, and sets up
 * a restart that adds a drillship's missing mod dependencies. DownloadSubscribedDrillships queues
 * Steam downloads for tagged items that are missing or outdated, and deletes cached folders with
 * no matching subscription. Each Steam completion reaches OnDownloaded, which copies the item's
 * files and removes it from the queue. The completion action runs once the queue is empty.
 * Separately, GetDependencies and OfferToDownloadDependencies collect inactive mods into
 * m_dependencies, which RestartGame merges with the current mod config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Persistence;
using Steamworks;
using TMPro;
using UnityEngine;

public class DrillshipDownloader : MonoBehaviour
{
    [NotNull] [SerializeField] private CustomSettings m_customSettings;
    [NotNull] [SerializeField] private UiScreen m_restartRequiredWindow;
    [NotNull] [SerializeField] private GameObject m_loadingCustomDrillshipsText;

    private Callback<DownloadItemResult_t> m_downloadCallback;

    /// <summary>
    /// Items whose Steam download is still outstanding; OnDownloaded removes one entry per matching
    /// completion.
    /// </summary>
    private List<WorkshopItem> m_pendingItems = new List<WorkshopItem>();
    private Action m_onDrillshipsDownloaded;
    private List<ModConfig.Element> m_dependencies = new List<ModConfig.Element>();

    private void OnDestroy()
    {
        m_downloadCallback?.Dispose();
    }

    public void DownloadSubscribedDrillships(Action onDownloaded)
    {
        m_loadingCustomDrillshipsText.SetActive(true);
        m_onDrillshipsDownloaded = onDownloaded;

        // Steam delivers each finished download to OnDownloaded through this registration, so it
        // must exist before any DownloadItem request below.
        m_downloadCallback = Callback<DownloadItemResult_t>.Create(OnDownloaded);

        m_pendingItems = new List<WorkshopItem>();

        for (int i = 0; i < SubscribedItems.Items.Count; ++i)
        {
            if (!SubscribedItems.Items[i].HasTag(DrillshipUploader.DrillshipTag))
                continue;

            // A folder named after the item's title counts as the local copy; a missing folder or
            // an out-of-date item triggers a high-priority download.
            if (!Directory.Exists(Path.Combine(DrillshipUploader.DrillshipsPath, SubscribedItems.Items[i].Title)) ||
                !SubscribedItems.Items[i].IsUpToDate)
            {
                SteamUGC.DownloadItem(new PublishedFileId_t(SubscribedItems.Items[i].Id), true);
                m_pendingItems.Add(SubscribedItems.Items[i]);
            }
        }

        if (!Directory.Exists(DrillshipUploader.DrillshipsPath))
        {
            Directory.CreateDirectory(DrillshipUploader.DrillshipsPath);
        }
        else
        {
            List<string> cachedDrillships = new List<string>();

            var directories = Directory.GetDirectories(DrillshipUploader.DrillshipsPath);
            foreach (var directory in directories)
            {
                // A cached folder is kept only if its info file matches some subscribed item, so
                // unsubscribed drillships are removed here.
                if (!SubscribedItems.TryFindItem(WorkshopUtils.ReadInfoFile(directory), 0,
                        SubscribedItems.Items.Count, out _))
                {
                    cachedDrillships.Add(directory);
                }
            }

            foreach (var drillship in cachedDrillships)
            {
                try
                {
                    // Only top-level files are deleted; Directory.Delete without recursion then
                    // throws if subfolders remain, which lands in the catch and is logged.
                    foreach (var drillshipFile in Directory.GetFiles(drillship))
                    {
                        File.Delete(drillshipFile);
                    }

                    Directory.Delete(drillship);
                }
                catch
                {
                    Debug.LogError("Could not delete directory " + drillship);
                }
            }
        }


        // With nothing to download, no callback will arrive, so completion is signalled here
        // instead.
        if (m_pendingItems.Count == 0)
        {
            if (m_loadingCustomDrillshipsText != null)
            {
                m_loadingCustomDrillshipsText.SetActive(false);
            }

            m_onDrillshipsDownloaded?.Invoke();
        }
    }

    private void OnDownloaded(DownloadItemResult_t param)
    {
        bool succeeded = param.m_eResult == EResult.k_EResultOK;

        var id = (ModId)param.m_nPublishedFileId;

        // Only the first matching entry is removed per completion. A failed download is still
        // removed, so one failure cannot stall the queue.
        for (int i = m_pendingItems.Count - 1; i >= 0; i--)
        {
            var item = m_pendingItems[i];
            if (id.Id != item.ModId.Id)
                continue;

            // The queued copy was taken before the download, so a fresh copy from the subscription
            // list is fetched to get the current install Path.
            RefreshItem(ref item);

            if (succeeded && item.HasTag(DrillshipUploader.DrillshipTag) && item.Path != null)
            {
                CopyToDrillshipsFolder(item);
            }

            m_pendingItems.RemoveAt(i);
            break;
        }

        if (m_pendingItems.Count == 0)
        {
            if (m_loadingCustomDrillshipsText != null)
            {
                m_loadingCustomDrillshipsText.SetActive(false);
            }

            m_onDrillshipsDownloaded?.Invoke();
        }
    }

    private void CopyToDrillshipsFolder(WorkshopItem drillship)
    {
        var sourceDirectory = new DirectoryInfo(drillship.Path);

        var dir = Path.Combine(DrillshipUploader.DrillshipsPath, drillship.Title);

        // A title such as "../x" resolves outside the drillships folder and is rejected before
        // anything is deleted or written.
        if (!IsInsideDrillshipsFolder(dir))
        {
            Debug.LogError("Could not copy drillship files");
            return;
        }

        try
        {
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            else
            {
                var targetDir = new DirectoryInfo(dir);

                // Old files are cleared first so files dropped from the new version do not linger.
                // Only top-level files are cleared or copied; subfolders are not.
                foreach (var file in targetDir.GetFiles())
                {
                    File.Delete(file.FullName);
                }
            }


            foreach (var sourceFile in sourceDirectory.GetFiles())
            {
                File.Copy(sourceFile.FullName, Path.Combine(dir, sourceFile.Name), true);
            }
        }
        catch
        {
            Debug.LogError("Could not copy drillship files");
        }
    }

    private static bool IsInsideDrillshipsFolder(string path)
    {
        // The trailing separator stops a sibling such as "Drillships2" from passing as a prefix
        // match for "Drillships".
        var basePath = Path.GetFullPath(DrillshipUploader.DrillshipsPath)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(basePath, StringComparison.Ordinal);
    }

    public void OfferToDownloadDependencies(ModId[] dependencies)
    {
        m_restartRequiredWindow.OpenScreen(m_restartRequiredWindow);
        // Earlier offers are discarded, so only the latest dependency list goes into the restart
        // config.
        m_dependencies.Clear();

        foreach (var dependency in dependencies)
        {
            m_dependencies.Add(new ModConfig.Element(dependency, 0, null, true));
        }
    }

    /// <summary>
    /// Leaves item unchanged if no subscribed item has the same Id.
    /// </summary>
    private void RefreshItem(ref WorkshopItem item)
    {
        foreach (var subscribedItem in SubscribedItems.Items)
        {
            if (subscribedItem.Id == item.Id)
            {
                item = subscribedItem;
                return;
            }
        }
    }

    /// <summary>
    /// Returns an empty array when the file is missing, fails to load as exported ship data, or
    /// lists no dependencies. For example, Dependencies "a, b" with "a" active yields only the id
    /// for "b".
    /// </summary>
    public ModId[] GetDependencies(FileInfo drillship)
    {
        List<ModId> mods = new List<ModId>();

        if (File.Exists(drillship.FullName))
        {
            var shipData = PersistenceJsonExtensions.ReadFromFile(drillship.FullName) as DataExportedGameObject;

            if (shipData != null && !string.IsNullOrEmpty(shipData.Dependencies))
            {
                var modSplit = shipData.Dependencies.Split(", ");
                foreach (var modId in modSplit)
                {
                    var id = ModId.Deserialize(modId);
                    if (IsModActive(id))
                        continue;
                    mods.Add(id);
                }
            }
        }

        return mods.ToArray();
    }

    /// <summary>
    /// A mod counts as present if it is either installed locally or currently active, compared by
    /// Id only.
    /// </summary>
    private bool IsModActive(ModId id)
    {
        foreach (var mod in LocalMods.Mods)
        {
            if (mod.ModId.Id == id.Id)
                return true;
        }

        foreach (var mod in ModManager.ActiveMods)
        {
            if (mod.Id.Id == id.Id)
                return true;
        }

        return false;
    }

    public void RestartGame()
    {
        m_customSettings.Apply();
        m_customSettings.ResetSettings();

        var modConfig = ModManager.LoadConfig();

        // Existing config mods are appended after the new dependencies without removing
        // duplicates.
        foreach (var mod in modConfig.Mods)
        {
            m_dependencies.Add(mod);
        }

        var json = ModConfig.Create(m_dependencies);
        // Passed to the restarted game alongside the new mod config.
        const string args = "-mods_resolved";
        ModManager.RestartWithConfiguration(json, args);
    }
}
