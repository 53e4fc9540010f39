/*
 * Fetches workshop decal packs through Steam UGC and fills DecalResource objects with textures
 * from them. Requests for an item that is not yet installed are queued in m_pending under its item
 * id. When Steam reports the download finished, OnDownloaded loads every queued decal from the
 * install folder, or gives each one its error texture, and then raises DecalPackDownloaded. Decal
 * ids are mapped to files through the pack's config, which is read once per item and cached in
 * m_configLookup. A path from the config is kept only if it resolves inside the pack folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;

/// <summary>
/// Class handling the download of a decal pack.
/// </summary>
public static class DecalDownloader {
    /// <summary>
    /// Steam download results arrive through OnDownloaded, which ignores results for item ids that
    /// have no entry in m_pending.
    /// </summary>
    private static Callback<DownloadItemResult_t> m_downloadCallback = new Callback<DownloadItemResult_t>(OnDownloaded, false);
    /// <summary>
    /// A key being present means a download for that item is in flight; its values are the decal
    /// requests to complete when it finishes.
    /// </summary>
    private static MultiDictionary<ulong, DecalInfo> m_pending = new MultiDictionary<ulong, DecalInfo>(4);

    /// <summary>
    /// Per item id, a map from decal id to file path built by LoadConfig; it is filled on first use
    /// and reused afterwards, never rebuilt.
    /// </summary>
    private static Dictionary<ulong, Dictionary<ushort, string>> m_configLookup = new Dictionary<ulong, Dictionary<ushort, string>>(8);
    
    /// <summary>
    /// Called when a decal pack is downloaded
    /// Parameters:<br/>
    /// param 0: the workshop item ID<br/>
    /// param 1: the directory of the decal pack (null on download failure)
    /// </summary>
    public static event Action<ulong, string> DecalPackDownloaded;

    /// <summary>
    /// One queued request: the decal to load, the resource to fill and the texture to use if
    /// loading fails.
    /// </summary>
    private struct DecalInfo {
        public ushort DecalId;
        public DecalResource Resource;
        public Texture2D ErrorDecal;
    }

    /// <summary>
    /// Gets all decals in the decal pack with the specified workshop item ID
    /// </summary>
    public static DictionaryKeyReader<ushort, string> GetDecals(ulong workshopItemId, string dir) {
        // dir must be the pack's install folder. The first call for an item reads and caches its
        // config, and later calls return the cache whatever dir is passed.
        return LoadConfig(workshopItemId, dir);
    }

    /// <summary>
    /// Downloads a decal pack
    /// </summary>
    /// <param name="workshopItemId">the workshop item ID of the decal pack</param>
    /// <param name="dir">the directory of the decal pack on success</param>
    /// <returns>whether the decal pack was downloaded (and exists) or not</returns>
    public static bool Download(ulong workshopItemId, out string dir) {
        if (!Steam.IsInitialized) {
            Debug.LogError($"Cannot load decal from workshop item id: {workshopItemId}, Steam not initialized");
            dir = null;
            return false;
        }

        PublishedFileId_t id = new PublishedFileId_t(workshopItemId);
        MultiDictionary<ulong, DecalInfo>.ValueList values = default;

        // A download is already running, so no second request is sent and the caller waits for
        // DecalPackDownloaded.
        if (m_pending.TryGetValues(workshopItemId, ref values)) {
            dir = null;
            return false;
        }

        // IsInstalled rejects stale or in-progress copies; 512 is the size of the buffer for the
        // folder path.
        if (IsInstalled(id) && SteamUGC.GetItemInstallInfo(id, out _, out dir, 512, out _)) {
            return true;
        }

        if (SteamUGC.DownloadItem(id, true)) {
            // The key is added with no decal entry, so later calls see the download as pending and
            // OnDownloaded still raises the event for it.
            m_pending.Add(workshopItemId);
            dir = null;
            return false;
        }

        // No pending entry is recorded, so nothing is waiting on this item.
        Debug.LogError("SteamUGC.DownloadItem failed: " + workshopItemId);
        dir = null;
        return false;
    }
    
    /// <summary>
    /// Downloads a decal from a decal pack
    /// </summary>
    /// <param name="workshopItemId">the workshop item ID of the decal pack</param>
    /// <param name="decalId">the ID of the decal in the decal pack</param>
    /// <param name="outputDecal">the resource in which the result is saved to</param>
    /// <param name="errorDecal">the decal that is set to the pack if the download failed</param>
    public static void Download(ulong workshopItemId, ushort decalId, DecalResource outputDecal, Texture2D errorDecal) {
        if (!Steam.IsInitialized) {
            outputDecal.SetErrorTexture(errorDecal);
            Debug.LogError($"Cannot load decal from workshop item id: {workshopItemId}, decal id: {decalId}, Steam not initialized");
            return;
        }
        
        PublishedFileId_t id = new PublishedFileId_t(workshopItemId);
        MultiDictionary<ulong, DecalInfo>.ValueList values = default;

        // Joins the running download instead of starting another one, so a single completion
        // serves all requests for the item.
        if (m_pending.TryGetValues(workshopItemId, ref values)) {
            m_pending.Add(workshopItemId, new DecalInfo {
                DecalId = decalId,
                Resource = outputDecal,
                ErrorDecal = errorDecal
            });
            return;
        }

        // The pack is already installed and current, so the decal is loaded synchronously before
        // returning.
        if (IsInstalled(id) && SteamUGC.GetItemInstallInfo(id, out _, out string dir, 512, out _)) {
            LoadDecal(workshopItemId, decalId, outputDecal, errorDecal, dir);
            return;
        }

        if (SteamUGC.DownloadItem(id, true)) {
            m_pending.Add(workshopItemId, new DecalInfo {
                DecalId = decalId,
                Resource = outputDecal,
                ErrorDecal = errorDecal
            });

            return;
        }

        // The download could not be started, so the resource gets the error texture right away.
        outputDecal.SetErrorTexture(errorDecal);
        Debug.LogError("SteamUGC.DownloadItem failed: " + workshopItemId);
    }

    /// <summary>
    /// Example: a state of Installed|NeedsUpdate gives false, so an outdated copy is downloaded
    /// again rather than loaded; Installed|Downloading also gives false.
    /// </summary>
    private static bool IsInstalled(PublishedFileId_t itemId) {
        uint state = SteamUGC.GetItemState(itemId);
        bool isInstalled = (state & (uint)EItemState.k_EItemStateInstalled) != 0;
        bool invalidState = (state & ((uint)EItemState.k_EItemStateDownloadPending | (uint)EItemState.k_EItemStateDownloading)) != 0;
        bool needsUpdate = (state & (uint)EItemState.k_EItemStateNeedsUpdate) != 0;

        return isInstalled && !invalidState && !needsUpdate;
    }

    private static void OnDownloaded(DownloadItemResult_t param) {
        MultiDictionary<ulong, DecalInfo>.ValueList values = default;

        // Only items with a pending entry are handled.
        if (m_pending.TryGetValues(param.m_nPublishedFileId.m_PublishedFileId, ref values)) {
            if (param.m_eResult == EResult.k_EResultOK &&
                SteamUGC.GetItemInstallInfo(param.m_nPublishedFileId, out _, out string dir, 512, out _))
            {
                foreach (DecalInfo decal in values) {
                    LoadDecal(param.m_nPublishedFileId.m_PublishedFileId, decal.DecalId, decal.Resource, decal.ErrorDecal, dir);
                }

                // The entry is removed before the event is raised, so a handler that calls
                // Download again finds the item installed rather than pending.
                m_pending.Remove(param.m_nPublishedFileId.m_PublishedFileId);
                DecalPackDownloaded?.Invoke(param.m_nPublishedFileId.m_PublishedFileId, dir);
            } else {
                Debug.LogError($"Download failed: {param.m_eResult}, workshop item id: {param.m_nPublishedFileId.m_PublishedFileId}");

                // Every waiting resource gets its own error texture, and a null dir in the event
                // signals the failure.
                foreach (DecalInfo decal in values) {
                    decal.Resource.SetErrorTexture(decal.ErrorDecal);
                }

                m_pending.Remove(param.m_nPublishedFileId.m_PublishedFileId);
                DecalPackDownloaded?.Invoke(param.m_nPublishedFileId.m_PublishedFileId, null);
            }
        }
    }

    private static void LoadDecal(
        ulong workshopItemId,
        ushort decalId,
        DecalResource outputDecal,
        Texture2D error,
        string dir
    ) {
        // Three checks run in order: the id is listed in the config, the file exists, and Replace
        // accepts the texture. The first check that fails sets the error texture and stops.
        if (!LoadConfig(workshopItemId, dir).TryGetValue(decalId, out string path)) {
            outputDecal.SetErrorTexture(error);
            Debug.LogError($"Decal with ID: {decalId} does not exists, workshop item ID: {workshopItemId}");
            return;
        }

        if (!File.Exists(path)) {
            outputDecal.SetErrorTexture(error);
            Debug.LogError($"Decal file not found, decal ID: {decalId}, workshop item ID: {workshopItemId}, file path: {path}");
            return;
        }

        if (!outputDecal.Replace(path)) {
            outputDecal.SetErrorTexture(error);
            Debug.LogError($"Decal file texture cannot be loaded, decal ID: {decalId}, workshop item ID: {workshopItemId}, file path: {path}");
            return;
        }
    }
    
    private static Dictionary<ushort, string> LoadConfig( ulong workshopItemId, string dir ) {
        if (!m_configLookup.TryGetValue( workshopItemId, out var lookup )) {
            // A missing or unreadable config yields no pairs, and the empty map is still cached.
            var names = DecalConfigFile.LoadNamePairs( dir );
            lookup = new Dictionary<ushort, string>( names.Length );

            foreach ( ref readonly var pair in names ) {
                if ( !TryCombineInDir( dir, pair.Value, out string decalPath ) ) {
                    Debug.LogError( $"Decal path outside of decal pack, decal ID: {pair.Key}, decal: {pair.Value}, decal pack: {dir}, decal pack workshop item id: {workshopItemId}" );
                } else if ( pair.Key <= ushort.MaxValue ) {
                    lookup[(ushort)pair.Key] = decalPath;
                } else {
                    Debug.LogError( $"Decal ID: {pair.Key} bigger than {ushort.MaxValue}, decal: {pair.Value}, decal pack: {dir}, decal pack workshop item id: {workshopItemId}" );
                }
            }

            m_configLookup[workshopItemId] = lookup;
        }

        return lookup;
    }

    private static bool TryCombineInDir( string dir, string name, out string path ) {
        path = null;

        try {
            path = Path.Combine( dir, name );
            // Trimming and then appending exactly one separator limits the prefix test to paths
            // inside dir. For dir "/packs/A", both "/packs/AB/x.png" and "/packs/A" itself fail.
            // An empty dir resolves against the current directory.
            string root = Path.GetFullPath( string.IsNullOrEmpty( dir ) ? "." : dir )
                .TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar ) + Path.DirectorySeparatorChar;
            // For dir "/packs/A", the name "../B/x.png" resolves to "/packs/B/x.png" and is
            // rejected; an absolute name outside dir is rejected the same way.
            return Path.GetFullPath( path ).StartsWith( root, StringComparison.Ordinal );
        } catch ( Exception ) {
            // Invalid path characters and other path errors are treated as being outside the
            // folder.
            return false;
        }
    }
}
