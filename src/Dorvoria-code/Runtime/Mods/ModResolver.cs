/*
 * Turns a list of mod ids into ordered mod records, following Steam Workshop dependencies. The
 * constructor creates a record for each id, starts downloads for workshop mods and queues ids for
 * a details query. Download callbacks fill in install info, and query callbacks add child ids,
 * which are resolved the same way. Every callback ends in FinishResolve, which sends the next
 * batched query. When no download, queued id or query is left, it loads manifests, spreads the
 * client requirement, sorts by load group, order and id, and orders the results through a
 * dependency graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using Object = UnityEngine.Object;

public class ModResolver : IDisposable, IComparer<ModResolver.ModData> {
    public class ModData {
        public ModId Id;
        public uint Version;
        public ulong Size;
        public string Path;
        public string Title;

        public ModManifest Manifest;

        public int IntermediateSortOrder;
        public bool RequiredOnClients;

        public ModLoadError Error;

        public ModId[] Children;
    }

    /// <summary>
    /// Static scratch buffer for query ids; its length caps each details query at 50 ids, and the
    /// rest stay queued for later rounds.
    /// </summary>
    private static readonly PublishedFileId_t[] m_tmpFileIds = new PublishedFileId_t[50];

    /// <summary>
    /// Lets a child id reported by Steam reuse the caller's ModId when one has the same numeric id.
    /// </summary>
    private Dictionary<ulong, ModId> m_localModMapping = new Dictionary<ulong, ModId>();

    private Dictionary<ModId, ModData> m_intermediateData = new Dictionary<ModId, ModData>();
    private HashSet<ModId> m_pendingDownload = new HashSet<ModId>();
    private List<PublishedFileId_t> m_pendingDependencies = new List<PublishedFileId_t>();

    public DictionaryReader<ModId, ModData> IntermediateData => m_intermediateData;
    public HashSetReader<ModId> PendingDownload => m_pendingDownload;
    public ListReader<PublishedFileId_t> PendingDependencies => m_pendingDependencies;
    public ArrayReader<ModData> Results => m_results;

    public bool IsQueryRunning => m_isQueryRunning;
    /// <summary>
    /// Results are assigned only at the end of FinishResolve, after nothing is pending.
    /// </summary>
    public bool HasFinished => m_results != null;

    public bool HasErrors => m_results != null && m_results.Any(s => s.Error != 0);

    private ModData[] m_results;

    private CallResult<SteamUGCQueryCompleted_t> m_queryResult;
    private Callback<DownloadItemResult_t> m_downloadCallback;
    private bool m_isQueryRunning;

    public ModResolver(IReadOnlyList<ModId> mods) {
        m_queryResult = new CallResult<SteamUGCQueryCompleted_t>(OnQueryResult);
        m_downloadCallback = new Callback<DownloadItemResult_t>(OnDownloaded, false);
        foreach (ModId mod in mods) {
            // Id 0 is never mapped; Dictionary.Add throws if two given mods share a nonzero id.
            if (mod.Id != 0) {
                m_localModMapping.Add(mod.Id, mod);
            }
        }
        foreach (ModId mod in mods) {
            Resolve(mod);
        }
        // The first call sends the first query and completes at once when nothing is pending; for
        // example, an empty list gives an empty result array.
        FinishResolve();
    }

    public void Dispose() {
        m_queryResult.Dispose();
        m_downloadCallback.Dispose();
    }

    private void Resolve(ModId mod) {
        // Repeated ids and children already seen stop here, which also ends recursion through
        // dependency cycles.
        if (m_intermediateData.ContainsKey(mod)) {
            return;
        }

        ModData data = new ModData();
        data.Id = mod;

        // The record is added before the checks, so failed ids still reach the results with their
        // error.
        m_intermediateData.Add(mod, data);

        if (!mod.IsValid) {
            data.Error = ModLoadError.InvalidId;
            return;
        }

        if (mod.IsLocal) {
            string path = LocalMods.RootDir + mod.LocalDir;
            if (System.IO.Directory.Exists(path)) {
                data.Version = 0;
                data.Path = path;
                data.Size = 0;
                data.Title = mod.LocalDir.Substring(1);
                // Local mods get an empty child array so FinishResolve does not flag them; with a
                // nonzero id they are still queried, and a returned result replaces these
                // children.
                data.Children = EmptyArray<ModId>.Value;
                if (mod.Id != 0) {
                    m_pendingDependencies.Add((PublishedFileId_t)mod);
                }
            } else {
                data.Error = ModLoadError.MissingPath;
            }
            return;
        }

        // A workshop mod waits in m_pendingDownload until OnDownloaded, and it is queued for the
        // details query at the same time.
        if (SteamUGC.DownloadItem((PublishedFileId_t)mod, false)) {
            m_pendingDownload.Add(mod);
            m_pendingDependencies.Add((PublishedFileId_t)mod);
        } else {
            data.Error = ModLoadError.SteamDownloadItemFailed;
            UnityEngine.Debug.LogError("SteamUGC.DownloadItem failed: " + mod);
        }
    }

    private void RequestDependencies() {
        // Only one query runs at a time; the remaining ids wait until OnQueryResult clears the
        // flag and FinishResolve calls back here.
        if (m_pendingDependencies.Count == 0 || IsQueryRunning) {
            return;
        }

        // With 120 ids pending, this round sends 50, and later rounds send 50 and then 20.
        int count = Math.Min(m_tmpFileIds.Length, m_pendingDependencies.Count);

        for (int i = 0; i < count; i++) {
            m_tmpFileIds[i] = m_pendingDependencies[i];
        }

        m_pendingDependencies.RemoveRange(0, count);

        var handle = SteamUGC.CreateQueryUGCDetailsRequest(m_tmpFileIds, (uint)count);
        // Asks Steam to include each item's child ids, which ProcessDependencies reads.
        SteamUGC.SetReturnChildren(handle, true);

        var result = SteamUGC.SendQueryUGCRequest(handle);
        m_queryResult.Set(result);
        m_isQueryRunning = true;
    }

    private void OnDownloaded(DownloadItemResult_t param) {
        var id = (ModId)param.m_nPublishedFileId;
        // The download callback also fires for items this resolver did not request; Remove filters
        // those out, though FinishResolve still runs.
        if (m_pendingDownload.Remove(id) && m_intermediateData.TryGetValue(id, out var data)) {
            // An OK result whose install info cannot be read falls to the last branch and becomes
            // NotInstalled.
            if (param.m_eResult == EResult.k_EResultOK &&
                SteamUGC.GetItemInstallInfo(
                    param.m_nPublishedFileId,
                    out ulong size,
                    out string folder,
                    512,
                    out uint version)) {
                data.Version = version;
                data.Path = folder;
                data.Size = size;
            } else if (param.m_eResult == EResult.k_EResultFileNotFound) {
                data.Error = ModLoadError.WorkshopItemDeleted;
            } else if (param.m_eResult == EResult.k_EResultAccessDenied) {
                data.Error = ModLoadError.WorkshopItemAccessDenied;
            } else {
                data.Error = ModLoadError.NotInstalled;
                UnityEngine.Debug.LogError($"SteamUGC.DownloadItem failed: {id.Id}, {param.m_eResult}");
            }
        }
        FinishResolve();
    }

    private void OnQueryResult(SteamUGCQueryCompleted_t param, bool bIOFailure) {
        m_queryResult.Dispose();
        m_queryResult = new CallResult<SteamUGCQueryCompleted_t>(OnQueryResult);
        try {
            if (bIOFailure) {
                UnityEngine.Debug.LogError("Error querying mod dependencies");
            } else {
                ProcessDependencies(param);
            }
        } finally {
            // The finally block clears the flag and frees the handle even if processing throws;
            // otherwise no later query could start.
            m_isQueryRunning = false;
            SteamUGC.ReleaseQueryUGCRequest(param.m_handle);
        }

        FinishResolve();
    }

    private void ProcessDependencies(SteamUGCQueryCompleted_t param) {
        for (uint i = 0; i < param.m_unNumResultsReturned; i++) {
            bool success = SteamUGC.GetQueryUGCResult(param.m_handle, i, out var details);
            // Results for ids without a record are ignored.
            if (success && m_intermediateData.TryGetValue((ModId)details.m_nPublishedFileId, out var data)) {
                var children = new PublishedFileId_t[details.m_unNumChildren];
                if (SteamUGC.GetQueryUGCChildren(param.m_handle, i, children, (uint)children.Length)) {
                    data.Children = new ModId[children.Length];
                    for (int j = 0; j < children.Length; j++) {
                        var child = children[j];
                        // Each child maps to the caller's local mod when the numeric id matches,
                        // then is resolved, so dependencies are found one level per query round.
                        data.Children[j] = m_localModMapping.TryGetValue(child.m_PublishedFileId, out var localMod) ? localMod : (ModId)child;
                    }
                    foreach (var child in data.Children) {
                        Resolve(child);
                    }
                } else {
                    // If the children cannot be read, the record gets an empty array instead of a
                    // failure.
                    data.Children = EmptyArray<ModId>.Value;
                }

                data.Title = details.m_rgchTitle;
            }
        }
    }

    private void FinishResolve() {
        RequestDependencies();

        // Each download or query callback calls back in, so this point is reached only after the
        // last outstanding item has finished.
        if (m_pendingDownload.Count > 0 || m_pendingDependencies.Count > 0 || IsQueryRunning) {
            return;
        }

        foreach (var data in m_intermediateData) {
            // Null children means no query result filled this record, so it is marked as a
            // dependency failure.
            if (data.Value.Children == null) {
                data.Value.Children = EmptyArray<ModId>.Value;
                data.Value.Error = ModLoadError.SteamDependencyLoadFailed;
            }

            if (!String.IsNullOrEmpty(data.Value.Path)) {
                data.Value.Manifest = ModUtils.LoadManifest(data.Value.Path, data.Key);
                if (data.Value.Manifest.MultiplayerMode == ModMultiplayerMode.Both) {
                    data.Value.RequiredOnClients = true;
                }
            }
        }

        // This is a second pass because AreClientOnly reads children's manifests, which must all
        // be loaded first.
        foreach (var data in m_intermediateData) {
            if (data.Value.RequiredOnClients) {
                MarkChildrenRequiredOnClients(data.Value);
            }

            if (data.Value.Manifest.MultiplayerMode == ModMultiplayerMode.ClientOnly && !AreClientOnly(data.Value.Children)) {
                data.Value.Error = ModLoadError.ClientOnlyDependsOnNonClientOnly;
            }
        }

        var unsortedData = m_intermediateData.Values.ToArray();
        // This gives a fixed base order; each record's index in it becomes IntermediateSortOrder,
        // which the graph uses as its item number.
        Array.Sort(unsortedData, this);

        int totalDependencies = 0;
        for (int i = 0; i < unsortedData.Length; i++) {
            unsortedData[i].IntermediateSortOrder = i;
            totalDependencies += unsortedData[i].Children.Length;
        }

        var graph = new DependencyGraph(unsortedData.Length, totalDependencies);
        for (int i = 0; i < unsortedData.Length; i++) {
            graph.AddItem();
            foreach (var dependency in unsortedData[i].Children) {
                // Every child was passed to Resolve, so this lookup finds a record.
                graph.AddDependency(m_intermediateData[dependency].IntermediateSortOrder);
            }
        }

        graph.SortDependencies();

        var tmpList = new List<int>();
        var sortedIndices = graph.Resolve(tmpList);
        m_results = new ModData[sortedIndices.Length];
        for (int i = 0; i < m_results.Length; i++) {
            // sortedIndices refers to the sorted array; for example, {2, 0, 1} yields the third,
            // first and second records.
            m_results[i] = unsortedData[sortedIndices[i]];
        }
        foreach (int brokenIndex in tmpList) {
            // The indices returned in tmpList are used as positions in m_results.
            m_results[brokenIndex].Error = ModLoadError.CyclicDependencyBroken;
        }
    }

    /// <summary>
    /// Returns true for an empty child list.
    /// </summary>
    private bool AreClientOnly(ModId[] children) {
        foreach (ModId child in children) {
            if (m_intermediateData[child].Manifest.MultiplayerMode != ModMultiplayerMode.ClientOnly) {
                return false;
            }
        }
        return true;
    }

    private void MarkChildrenRequiredOnClients(ModData modData) {
        foreach (ModId childId in modData.Children) {
            var child = m_intermediateData[childId];
            // The flag doubles as a visited mark, so cycles and shared children are walked only
            // once.
            if (!child.RequiredOnClients) {
                child.RequiredOnClients = true;
                MarkChildrenRequiredOnClients(child);
            }
        }
    }

    /// <summary>
    /// Records are ordered by load group, then load order, then id. For example, two mods with
    /// equal group and order are ordered by their ids.
    /// </summary>
    int IComparer<ModData>.Compare(ModData x, ModData y) {
        int result = x.Manifest.LoadGroup.CompareTo(y.Manifest.LoadGroup);
        if (result == 0) {
            result = x.Manifest.LoadOrder.CompareTo(y.Manifest.LoadOrder);

            if (result == 0) {
                result = x.Id.CompareTo(y.Id);
            }
        }

        return result;
    }
}
