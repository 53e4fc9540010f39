/*
 * Keeps a list of the Steam Workshop items the user is subscribed to, plus any ids in ExtraQuery,
 * and fills in their details one page at a time. Refresh rebuilds the id buffer and reorders
 * m_items so that items already known keep their data, then calls RequestNextPage. RequestNextPage
 * sends one details query for up to 50 ids, and OnQueryCompleted copies the results in through
 * LoadResults before asking for the next page, until the buffer is used up. Preview images
 * download separately: LoadResults starts one download per item, and OnPreviewDownloaded writes
 * the bytes into that item's placeholder texture. Changed fires after Refresh reorders the list
 * and after each page that updated at least one item.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public static class SubscribedItems
{
    /// <summary>
    /// One entry per queried id, in the order of m_activeQueryIds after a Refresh; LoadResults and
    /// OnPreviewDownloaded find entries by Id, not by position.
    /// </summary>
    private static List<WorkshopItem> m_items = new List<WorkshopItem>(64);

    private static CallResult<SteamUGCQueryCompleted_t> m_activeQuery;

	private static char[] m_tagSeparators = new char[] { ',' };

	/// <summary>
	/// Sixteen entries, one for each pixel of the 4x4 placeholder preview texture made in
	/// LoadResults.
	/// </summary>
	private static Color32[] m_defaultColors = new Color32[16];
		
    /// <summary>
    /// Ids to query; entries from m_activeQueryIdStart up to m_activeQueryIdCount have not been
    /// sent yet, and RequestNextPage advances the start by one page per request.
    /// </summary>
    private static PublishedFileId_t[] m_activeQueryIds = new PublishedFileId_t[128];
    private static int m_activeQueryIdCount = 0;
    private static int m_activeQueryIdStart = 0;

    /// <summary>
    /// Raised on the thread that runs the Steam callbacks, whenever the list is reordered or item
    /// details change.
    /// </summary>
    public static event Action Changed;

    private static CallResult<RemoteStorageDownloadUGCResult_t>.APIDispatchDelegate m_onPreviewDownloaded = OnPreviewDownloaded;
    private static List<PreviewInfo> m_previewDownloads = new List<PreviewInfo>(8);

    /// <summary>
    /// Ids queried on each Refresh even when the user is not subscribed to them; zero, invalid and
    /// already-subscribed ids are skipped.
    /// </summary>
    public static readonly List<PublishedFileId_t> ExtraQuery = new List<PublishedFileId_t>();

    public static bool IsLoading
    {
        get
        {
            return m_activeQuery != null;
        }
    }

    public static int ItemRequestQueueSize
    {
        get
        {
            return m_activeQueryIdCount - m_activeQueryIdStart;
        }
    }

    public static int PendingPageCount
    {
        get
        {
            if (!IsLoading) return 0;
            // Counts the pages still to request plus the one in flight, e.g. 120 queued ids gives
            // 120 / 50 = 2, plus 1, which is 3.
            return Mathf.CeilToInt(ItemRequestQueueSize / 50) + 1;
        }
    }

    public static int TotalPageCount
    {
        get
        {
            return m_items.Count / 50;
        }
    }

    public static float Progress
    {
        get
        {
            if (TotalPageCount <= 0) return 1f;
            // For example, 200 items (4 pages) with 1 page pending gives 1 - 1/4 = 0.75; an empty
            // list reports 1.
            return 1f - PendingPageCount / (float)TotalPageCount;
        }
    }

    public static ListReader<WorkshopItem> Items
    {
        get
        {
            return m_items;
        }
    }

    public static void Refresh()
    {
        if (!Steam.IsInitialized) return;
        // A running query is cancelled and its CallResult reused for the new pages, so IsLoading
        // stays true across the restart.
        if (m_activeQuery != null)
        {
            m_activeQuery.Cancel();
        }
        else
        {
            m_activeQuery = new CallResult<SteamUGCQueryCompleted_t>(OnQueryCompleted);
        }

        // Pending preview downloads belong to the old list, so they are dropped; any result that
        // still arrives finds no entry in TryPopPreview and is ignored.
        foreach (var preview in m_previewDownloads) preview.CallResult.Dispose();
        m_previewDownloads.Clear();

        m_activeQueryIdStart = 0;
        m_activeQueryIdCount = (int)SteamUGC.GetNumSubscribedItems();
        if (m_activeQueryIds.Length < m_activeQueryIdCount + ExtraQuery.Count)
        {
            // Grows to double the size or to the exact need, whichever is larger, e.g. 128 slots
            // with 150 subscribed and 10 extra ids becomes 256.
            m_activeQueryIds = new PublishedFileId_t[Math.Max(m_activeQueryIds.Length * 2, m_activeQueryIdCount + ExtraQuery.Count)];
        }
        // Steam returns how many ids it actually wrote, which becomes the real count.
        m_activeQueryIdCount = (int)SteamUGC.GetSubscribedItems(m_activeQueryIds, (uint)m_activeQueryIdCount);

		foreach (var id in ExtraQuery)
		{
			if (id == PublishedFileId_t.Invalid || id.m_PublishedFileId == 0) continue;
            // Only the filled part of the buffer is searched, because slots past the count hold
            // stale ids from earlier refreshes.
            if (Array.IndexOf(m_activeQueryIds, id, 0, m_activeQueryIdCount) >= 0) continue;

			m_activeQueryIds[m_activeQueryIdCount] = id;
			m_activeQueryIdCount++;
		}

        // Entries before this index are the old list; new entries are appended after it and the
        // old range is removed at the end.
        int startFoundItems = m_items.Count;
        for (int i = 0; i < m_activeQueryIdCount; i++)
        {
            ulong item = (ulong)m_activeQueryIds[i];
            // A known item is moved to the end with its details and preview kept, and flagged
            // pending until its new details arrive; the Empty left in its old slot has no preview,
            // so the cleanup below does not destroy the moved texture.
            if (TryFindItem(item, 0, startFoundItems, out var findIndex))
            {
                var value = m_items[findIndex];
                value.State |= WorkshopItem.StatePendingUpdate;
                m_items.Add(value);
                m_items[findIndex] = WorkshopItem.Empty;
            }
            else
            {
                var value = WorkshopItem.Empty;
                value.LocalDir = null;
                value.Id = item;
                m_items.Add(value);
            }
        }

        // Only items no longer subscribed still hold a preview in the old range, so only their
        // textures are destroyed.
        for (int i = 0; i < startFoundItems; i++)
        {
            if (m_items[i].Preview != null) UnityEngine.Object.DestroyImmediate(m_items[i].Preview);
        }
        m_items.RemoveRange(0, startFoundItems);
        Changed?.Invoke();
        RequestNextPage();
    }

    /// <summary>
    /// The loop runs from startIndex up to, but not including, count, so count is an end index
    /// rather than a length; index is -1 when nothing matches.
    /// </summary>
    public static bool TryFindItem(ulong id, int startIndex, int count, out int index)
    {
        for (int i = startIndex; i < count; i++)
        {
            if (m_items[i].Id == id)
            {
                index = i;
                return true;
            }
        }
        index = -1;
        return false;
    }

    private static void OnQueryCompleted(SteamUGCQueryCompleted_t param, bool bIOFailure)
    {
        try
        {
            // After an IO failure no further pages are requested and IsLoading becomes false; ids
            // still in the buffer stay without details.
            if (bIOFailure)
            {
                Debug.LogError("Error querying workshop details");
                m_activeQuery.Dispose();
                m_activeQuery = null;
                return;
            }
            LoadResults(param);
            RequestNextPage();
        }
        finally
        {
            // The query handle is released even on failure or exception, and only after
            // LoadResults has read from it.
            SteamUGC.ReleaseQueryUGCRequest(param.m_handle);
        }
    }

    private static void RequestNextPage()
    {
        if (m_activeQueryIdStart < m_activeQueryIdCount)
        {
            // Pages hold at most 50 ids, e.g. 120 ids go out as 50, 50 and 20, and then the next
            // call disposes the CallResult.
            int requestCount = Math.Min(m_activeQueryIdCount - m_activeQueryIdStart, 50);
            var query = SteamUtility.CreateQueryUGCDetailsRequest(m_activeQueryIds, m_activeQueryIdStart, requestCount);
            SteamUGC.SetReturnChildren(query, true);
            SteamUGC.SetReturnMetadata(query, true);
            m_activeQuery.Set(SteamUGC.SendQueryUGCRequest(query));
            m_activeQueryIdStart += requestCount;
        }
        else
        {
            m_activeQuery.Dispose();
            m_activeQuery = null;
        }
    }

    private static void LoadResults(SteamUGCQueryCompleted_t param)
    {
        // Set once any result was copied into the list, so Changed fires only for pages that
        // changed something.
        bool isUnityThread = false;
        for (uint i = 0; i < param.m_unNumResultsReturned; i++)
        {
            if (!SteamUGC.GetQueryUGCResult(param.m_handle, i, out var details)) continue;
            int itemIndex = m_items.FindIndex((s) => s.Id == (ulong)details.m_nPublishedFileId);
            // Results whose id is no longer in the list are skipped.
            if (itemIndex < 0) continue;

            var value = m_items[itemIndex];
            value.Title = details.m_rgchTitle;
            value.Description = details.m_rgchDescription;
            value.Tags = details.m_rgchTags.Split(m_tagSeparators, StringSplitOptions.RemoveEmptyEntries);
            value.LocalDir = null;
            // This overwrites State with Steam's item state, which clears the pending-update flag
            // that Refresh set.
            value.State = (EItemState)SteamUGC.GetItemState(details.m_nPublishedFileId);
            value.Visibility = details.m_eVisibility;
            value.Version = details.m_rtimeUpdated;
            value.Owner = details.m_ulSteamIDOwner;
            // Metadata that is missing or empty is stored as null.
            value.Metadata = SteamUGC.GetQueryUGCMetadata(param.m_handle, i, out string metadata, 1024) && metadata != "" ? metadata : null;

            if (SteamUGC.GetItemInstallInfo(details.m_nPublishedFileId, out var size, out var folder, 512, out var version))
            {
                value.InstalledVersion = version;
                value.Path = folder;
                value.Size = size;
            }
            else
            {
                value.InstalledVersion = 0L;
                value.Path = null;
                value.Size = 0L;
            }

            if (details.m_nPreviewFileSize > 0)
            {
                // A 4x4 placeholder is shown until OnPreviewDownloaded loads the real image into
                // this same texture.
                value.Preview = new Texture2D(4, 4);
                value.Preview.SetPixels32(m_defaultColors);
                value.Preview.Apply();
                LoadPreview(value.ModId, details.m_hPreviewFile);
            }

            // The array is sized by the child count in the result; Dependencies keeps its earlier
            // value if the children cannot be read.
            var children = new PublishedFileId_t[details.m_unNumChildren];
            if (SteamUGC.GetQueryUGCChildren(param.m_handle, i, children, (uint)children.Length))
            {
                value.Dependencies = ArrayHelper.Select(children, (s) => (ModId)s);
            }

            m_items[itemIndex] = value;
            isUnityThread = true;
        }

        if (isUnityThread) Changed?.Invoke();
    }

    private static void LoadPreview(ModId modId, UGCHandle_t hPreviewFile)
    {
        var info = new PreviewInfo();
        info.Id = modId;
        info.PreviewFileId = hPreviewFile;
        info.CallResult = new CallResult<RemoteStorageDownloadUGCResult_t>(m_onPreviewDownloaded);
        info.CallResult.Set(SteamRemoteStorage.UGCDownload(hPreviewFile, 0));
        m_previewDownloads.Add(info);
    }

    private static void OnPreviewDownloaded(RemoteStorageDownloadUGCResult_t param, bool bIOFailure)
    {
        // Each download is matched to its request by file handle, so results from downloads
        // dropped by Refresh are ignored.
        if (!TryPopPreview(param.m_hFile, out var info)) return;
        if (bIOFailure)
        {
            Debug.LogError("IO Error downloading preview for workshop item: " + info.Id.Id);
            return;
        }
		
        int size = param.m_nSizeInBytes;
        byte[] data = new byte[size];
        // The read also closes the downloaded file handle.
        if (SteamRemoteStorage.UGCRead(param.m_hFile, data, size, 0U, EUGCReadAction.k_EUGCRead_Close) > 0)
        {
            int itemIndex = m_items.FindIndex((s) => s.Id == info.Id.Id);
            if (itemIndex >= 0)
            {
                // Texture2D is a reference type, so loading into the texture read from the struct
                // copy changes the texture the stored item points to.
                m_items[itemIndex].Preview.LoadImage(data, true);
            }
        }
        else Debug.LogError("Error loading workshop item preview: " + info.Id.Id);
    }

    /// <summary>
    /// Removes the matched entry, so each download result is handled once.
    /// </summary>
    private static bool TryPopPreview(UGCHandle_t fileId, out PreviewInfo info)
    {
        for (int i = 0; i < m_previewDownloads.Count; i++)
        {
            var value = m_previewDownloads[i];
            if (value.PreviewFileId != fileId) continue;
            info = value;
            m_previewDownloads.RemoveAtFast(i);
            return true;
        }
        info = default;
        return false;
    }

    private struct PreviewInfo
    {
        public ModId Id;
        public UGCHandle_t PreviewFileId;
        public CallResult<RemoteStorageDownloadUGCResult_t> CallResult;
    }
}
