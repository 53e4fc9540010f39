/*
 * Shows the progress of a set of mod downloads and, once they finish, either calls
 * ModManager.RestartWithConfiguration with a mod configuration or shows the first error.
 * BeginDownload starts a ModDownloader and a Workshop query at the same time, and the query's
 * callback fills a title lookup that the display and the configuration read. Every Update rebuilds
 * the whole status text from the downloader's results. Release disposes the query and the
 * downloader, and it runs on disable, on destroy and before each new download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModDownloaderUi : MonoBehaviour
{
    [NotNull, SerializeField] private TMP_Text m_resolveText;
    [NotNull, SerializeField] private ModErrorTexts m_errorNames;
    [NotNull, SerializeField] private ModErrorTexts m_downloadErrors;
    [NotNull, SerializeField] private WorkshopItemStateTexts m_states;
    /// <summary>
    /// Reused buffer, cleared at the start of each Update before the text is rebuilt.
    /// </summary>
    StringBuilder m_tmpText = new StringBuilder(1024);
    ModDownloader m_downloader;
    /// <summary>
    /// Filled only when the query callback succeeds, so it can be empty or partial while text is
    /// written. Lookups then fall back to the mod id, or to an empty title in the config.
    /// </summary>
    Dictionary<ulong, string> m_titleLookup = new Dictionary<ulong, string>();
    WorkshopItemQuery m_query;
    string m_commandLineArguments;
    public string CommandLineArguments => m_commandLineArguments;

    void OnDestroy()
    {
        Release();
    }

    void OnDisable()
    {
        Release();
    }

    void Update()
    {
        if (m_downloader != null)
        {
            m_tmpText.Clear();
            if (m_downloader.HasFinished)
                OnDownloadFinished(m_tmpText);
            WriteModState(m_tmpText);
            m_resolveText.SetText(m_tmpText);
        }
    }

    void Release()
    {
        if (m_query != null)
        {
            m_query.Dispose();
            m_query = null;
        }

        if (m_downloader != null)
        {
            m_downloader.Dispose();
            m_downloader = null;
        }
    }

    public void BeginDownload(ListReader<ModDownloader.Input> mods, string commandLineArguments)
    {
        // Disposes any earlier query and downloader before the fields are replaced, so they are
        // not left running.
        Release();
        m_commandLineArguments = commandLineArguments;
        m_downloader = new ModDownloader(mods);
        // Entries whose ModId equals default are left out of the title query.
        m_query = new WorkshopItemQuery(
            mods.Where(s => s.ModId != default).Select(s => new PublishedFileId_t(s.ModId)).ToArray(),
            null, OnQueryResult);
    }

    void OnQueryResult(int firstItemIndex, SteamUGCQueryCompleted_t queryResult, bool ioFailure)
    {
        // When the query fails, no titles are recorded at all.
        if (queryResult.m_eResult != EResult.k_EResultOK || ioFailure)
            return;

        for (uint i = 0; i < queryResult.m_unNumResultsReturned; i++)
        {
            if (SteamUGC.GetQueryUGCResult(queryResult.m_handle, i, out var detail))
                m_titleLookup[detail.m_nPublishedFileId.m_PublishedFileId] = detail.m_rgchTitle;
        }
    }

    void OnDownloadFinished(StringBuilder text)
    {
        var error = ModLoadError.None;
        // Only the first failing result, in result order, is reported.
        foreach (var x in m_downloader.Results)
        {
            if (x.Error != ModLoadError.None)
            {
                error = x.Error;
                break;
            }
        }

        if (error == ModLoadError.None)
        {
            ModManager.RestartWithConfiguration(CreateConfig(), m_commandLineArguments);
        }
        else
        {
            var name = m_errorNames.TryGetText(error, out var errorName) ? errorName : error.ToString();
            var msg = m_downloadErrors.TryGetText(error, out var errorMessage) ? errorMessage : error.ToString();
            text.AppendLine("MOD DOWNLOAD ERROR: " + name).AppendLine(msg).AppendLine();
        }
    }

    ModConfig CreateConfig()
    {
        // Downloaded mods come first, in the downloader's result order. Active client-only mods
        // are then merged in by load order.
        var result = new List<SortInfo>(m_downloader.Results.Count + ModManager.ActiveMods.Count);

        foreach (var x in m_downloader.Results)
        {
            var element = new SortInfo();
            element.Id = x.Id;
            element.Version = x.Version;
            element.Title = m_titleLookup.GetValueOrDefault(x.Id.Id, string.Empty);
            element.RequiredOnClients = x.RequiredOnClients;
            var manifest = ModUtils.LoadManifest(x.Path, x.Id);
            element.LoadGroup = manifest.LoadGroup;
            element.LoadOrder = manifest.LoadOrder;
            result.Add(element);
        }

        // appendPosition only moves forward, so each merged mod lands after the previously placed
        // or matched one.
        var appendPosition = 0;
        foreach (var x in ModManager.ActiveMods)
        {
            if (x.Manifest.MultiplayerMode != ModMultiplayerMode.ClientOnly)
                continue;
            // A non-local client-only mod that was already downloaded is not added twice. Later
            // inserts are pushed past its position instead.
            if (!x.Id.IsLocal && TryFind(result, x.Id.Id, out var existingIndex))
            {
                appendPosition = Math.Max(appendPosition, existingIndex + 1);
                continue;
            }

            var data = new SortInfo();
            data.Id = x.Id;
            data.Version = x.Version;
            data.Title = x.Manifest.Title;
            data.RequiredOnClients = x.RequiredOnClients;
            data.LoadGroup = x.Manifest.LoadGroup;
            data.LoadOrder = x.Manifest.LoadOrder;
            // Scans forward to the first entry that sorts after the new one and inserts there. For
            // example, with entries sorting as e0 < e1 and a new d where e0 < d < e1, d goes to
            // index 1. appendPosition then stays at 1, so the next scan starts at d.
            for (; appendPosition < result.Count; appendPosition++)
            {
                var value = result[appendPosition];
                if (Compare(value, data) > 0)
                    break;
            }
            result.Insert(appendPosition, data);
        }

        return ModConfig.Create(result.Select(s => new ModConfig.Element(s.Id, s.Version, s.Title, s.RequiredOnClients)).ToArray());
    }

    /// <summary>
    /// Orders by LoadGroup, then LoadOrder, then Id as the final tie-breaker.
    /// </summary>
    int Compare(in SortInfo left, in SortInfo right)
    {
        var order = left.LoadGroup.CompareTo(right.LoadGroup);
        if (order == 0)
        {
            order = left.LoadOrder.CompareTo(right.LoadOrder);
            if (order == 0)
                return left.Id.CompareTo(right.Id);
        }
        return order;
    }

    struct SortInfo
    {
        public ModId Id;
        public long Version;
        public string Title;
        public bool RequiredOnClients;
        public ModLoadGroup LoadGroup;
        public int LoadOrder;
    }

    /// <summary>
    /// Linear search that matches on the numeric Id.Id only and returns the first match.
    /// </summary>
    bool TryFind(List<SortInfo> result, ulong id, out int index)
    {
        for (int i = 0; i < result.Count; i++)
        {
            if (result[i].Id.Id == id)
            {
                index = i;
                return true;
            }
        }
        index = -1;
        return false;
    }

    /// <summary>
    /// Writes one line per result: the title (or the id when there is none), the Workshop state or
    /// "Local", download progress while downloading, and any error.
    /// </summary>
    void WriteModState(StringBuilder text)
    {
        foreach (var x in m_downloader.Results)
        {
            if (m_titleLookup.TryGetValue(x.Id.Id, out var title) && !string.IsNullOrEmpty(title))
                text.Append(title);
            else
                text.Append(x.Id.ToString());
            text.Append(":    ");
            if (!x.Id.IsLocal)
            {
                var state = (EItemState)SteamUGC.GetItemState((PublishedFileId_t)x.Id);
                // If no configured text exists, the raw enum name is shown with its k_EItemState
                // prefix removed.
                text.Append(m_states.TryGetText(state, out var stateName) ? stateName : state.ToString().Replace("k_EItemState", string.Empty));
                if (state.HasFlag(EItemState.k_EItemStateDownloading) && SteamUGC.GetItemDownloadInfo(new PublishedFileId_t(x.Id.Id), out var done, out var total))
                {
                    // For example, total 5242880 bytes and done 2621440 give 5 MB and 0.5, which
                    // is shown as 50%.
                    var totalMB = total / 1024f / 1024f;
                    var donePC = done / (float) total;
                    text.Append(" ").Concat(totalMB, 1).Append(" MB, ").Concat(donePC * 100f, 0).Append("%");
                }
            }
            else
            {
                text.Append("Local");
            }
            if (x.Error != ModLoadError.None)
                text.Append(", ERROR: " + x.Error);
            text.AppendLine();
        }

        // A footer reflecting HasFinished follows a blank line.
        text.AppendLine().Append(m_downloader.HasFinished ? "Finished" : "...in progress...");
        m_resolveText.SetText(text);
    }
}
