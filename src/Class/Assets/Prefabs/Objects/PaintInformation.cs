using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;

public class PaintjobDownloader
{
    /// <summary>
    /// Root folder for local paint jobs, with one subfolder per title.
    /// </summary>
    public static string PaintjobsPath = Path.Combine(Application.persistentDataPath, "Paintjobs");
    private Callback<DownloadItemResult_t> m_paintjobDownloadedCallback;
    private System.Action<ulong> m_onItemUploaded;

    /// <summary>
    /// A subscribed workshop item is only unsubscribed, and its files are left in place. Otherwise
    /// the files in the local title folder are deleted and then the folder itself. Directory.Delete
    /// without recursion throws if subfolders remain.
    /// </summary>
    public static void RemovePaintjob(ulong workshopId, string title)
    {
        if (SubscribedItems.TryFindItem(workshopId, 0, SubscribedItems.Items.Count, out var itemIndex)) 
        { 
            SteamUGC.UnsubscribeItem(new PublishedFileId_t(workshopId));
            return;
        }

        var paintjobPath = GetPaintjobPath(workshopId, title);
        var files = new DirectoryInfo(paintjobPath).GetFiles();
        foreach (var f in files) { f.Delete(); }
        Directory.Delete(paintjobPath);
    }

    public static void EnsurePathToPaintjobs()
    {
        if (Directory.Exists(PaintjobsPath) == false)
        {
            Directory.CreateDirectory(PaintjobsPath);
        }
    }

    /// <summary>
    /// An id of 0, or an id with no subscribed item, falls back to the local folder named after the
    /// title.
    /// </summary>
    public static string GetPaintjobPath(ulong id, string title)
    {
        if (id != 0ul)
        {
            if (SubscribedItems.TryFindItem(id, 0, SubscribedItems.Items.Count, out var itemIndex))
            {
                return SubscribedItems.Items[itemIndex].Path;
            }
        }

        return Path.Combine(PaintjobsPath, title);
    }

    public PaintUtils.DataPaintBuffer GetPaintjobData(ulong workshopId, string title)
    {
        var path = GetPaintjobPath(workshopId, title);
        if (path == null) { return null; }

        var directory = new DirectoryInfo(path);
        // Returns the first "*_paintjob" file that reads as a DataPaintBuffer, or null when none
        // does.
        var fileInPaintjob = directory.GetFiles("*_paintjob");
        foreach (var f in fileInPaintjob)
        {
            var buff = f.FullName.ReadFromFile() as PaintUtils.DataPaintBuffer;
            if (buff != null)
            {
                return buff;
            }
        }
        return null;
    }

    private void SaveThumbnail(Texture2D texture, string path)
    {
        File.WriteAllBytes(Path.Combine(path, ".thumb.png"), texture.EncodeToPNG());
    }

    public StoredPalette StorePaintjob(string paintjobName, PaintPalette palette, Texture2D thumbnail)
    {
        var paintJobPath = Path.Combine(PaintjobsPath, paintjobName);
        if (!Directory.Exists(paintJobPath)) { Directory.CreateDirectory(paintJobPath); }

        SaveThumbnail(thumbnail, paintJobPath);

        var buff = PaintUtils.SavePaintJob(palette);
        buff.WriteToFile(Path.Combine(paintJobPath, paintjobName + "_paintjob"));

        // Both ids are 0 because the paint job exists only locally at this point.
        return new StoredPalette() {Title = paintjobName, WorkshopId = 0ul, AuthorityId = 0ul, Thumbnail = thumbnail};
    }

    public void RewritePaintjob(string paintjobName, PaintPalette palette, Texture2D thumbnail)
    {
        var paintJobPath = GetPaintjobPath(0ul, paintjobName);
        var directory = new DirectoryInfo(paintJobPath);
        var files = directory.GetFiles();
        foreach (var f in files)
        {
            // The ".workshop" file is kept so the folder stays linked to its published item, and
            // every other file is replaced.
            if (f.Name != ".workshop") { f.Delete(); }
        }

        SaveThumbnail(thumbnail, directory.FullName);

        var buff = PaintUtils.SavePaintJob(palette);
        buff.WriteToFile(Path.Combine(paintJobPath, paintjobName + "_paintjob"));
    }

    public void RewritePaintjob2(string paintjobName, PaintPalette palette, Texture2D thumbnail)
    {
        var paintJobPath = GetPaintjobPath(0ul, paintjobName);

        // The workshop id is read before RemovePaintjob deletes the folder and its ".workshop"
        // file, then written back after StorePaintjob recreates the folder.
        var workshopId = WorkshopUtils.ReadInfoFile(paintJobPath);
        RemovePaintjob(0ul, paintjobName);
        StorePaintjob(paintjobName, palette, thumbnail);

        File.WriteAllText(Path.Combine(paintJobPath, ".workshop"), workshopId.ToString());
    }

    public bool UploadLocalPaintjob(PaintPalette palette, ulong workshopId, string title, System.Action<ulong> itemUploadedCallback)
    {
        // The callback is kept in a field, so a later call replaces it before an earlier upload
        // reports back.
        m_onItemUploaded = itemUploadedCallback;
        var dependencies = new List<ModId>();
        var resource = default(DynamicAssetDatabase.AssetGuid);

        foreach (var pat in palette.Patterns)
        {
            foreach (var decal in pat.Decals)
            {
                // This is the same LoaderId 2 check as UsesLocalDecals: any such decal aborts with
                // false before any upload, and the callback is not invoked. LoaderId 1 decals
                // become item dependencies.
                if (DynamicAssetDatabase.TryGetAssetGuid(decal.TextureResource.AssetId, ref resource))
                {
                    if(resource.LoaderId == 2)
                    {
                        return false;
                    }
                    else if(resource.LoaderId == 1)
                    {
                        var id = new ModId(resource.AssetId, "decal");
                        dependencies.Add(id);
                    }
                }
            }
        } 

        var paintjobPath = GetPaintjobPath(0ul, title);
        var tags = new []{"Paint job"};

        // The uploaded content is the local title folder, published as public with the single tag
        // "Paint job".
        var item = new WorkshopItem(){Title = title, Tags = tags, Id = workshopId, LocalDir = null, Preview = null, Path = paintjobPath,
                                        Dependencies = dependencies.ToArray(), Visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic};

        var createUpload = WorkshopUtils.CreateUpload(item, "Paintjob");

        // The ioFail flag is ignored; OnPaintjobUploaded judges success only from the result code.
        var cb = new CallResult<SubmitItemUpdateResult_t>.APIDispatchDelegate(
            (SubmitItemUpdateResult_t param , bool ioFail) => OnPaintjobUploaded(param));
        WorkshopUpload.Upload(createUpload, null, cb);
        return true;
    }

    public static bool UsesLocalDecals(PaintPalette palette)
    {
        var resource = default(DynamicAssetDatabase.AssetGuid);
        foreach (var pat in palette.Patterns)
        {
            foreach (var decal in pat.Decals)
            {
                if (DynamicAssetDatabase.TryGetAssetGuid(decal.TextureResource.AssetId, ref resource))
                {
                    if(resource.LoaderId == 2)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }


    private void OnPaintjobUploaded(SubmitItemUpdateResult_t param)
    {
        // On failure the callback receives 0. On success the item is subscribed and the
        // subscription list refreshed before the callback gets the new workshop id.
        if(param.m_eResult != EResult.k_EResultOK)
        {
            m_onItemUploaded(0ul);
            return;
        }
        var workshopId = param.m_nPublishedFileId.m_PublishedFileId;
        SteamUGC.SubscribeItem(param.m_nPublishedFileId);
        SubscribedItems.Refresh();
        
        m_onItemUploaded(workshopId);
    }

    public void Clear()
    {
        m_paintjobDownloadedCallback?.Dispose();
    }
}
