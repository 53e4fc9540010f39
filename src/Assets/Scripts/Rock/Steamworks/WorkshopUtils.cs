/*
 * Helpers for a mod folder's Workshop files: finding the thumbnail image, building a
 * WorkshopItemUpload from a loaded item, and writing or reading the small file that stores a
 * folder's Workshop id. The id file holds the id as decimal text; read and write errors are
 * logged, not thrown, and reading returns 0 when no id can be read.
 */
using System.IO;
using Steamworks;
using UnityEngine;

public static class WorkshopUtils
{
    public static readonly string ThumbPngFileName = ".thumb.png";
    public static readonly string ThumbJpgFileName = ".thumb.jpg";
    public static readonly string WorkshopIdFileName = ".workshop";

    public static string GetThumbPath(string dir)
    {
        // A PNG thumbnail wins over a JPG; null means the folder has neither.
        var pngThumb = Path.Combine(dir, ThumbPngFileName);
        if (File.Exists(pngThumb)) return pngThumb;

        var jpgThumb = Path.Combine(dir, ThumbJpgFileName);
        if (File.Exists(jpgThumb)) return jpgThumb;

        return null;
    }

    public static WorkshopItemUpload CreateUpload(this WorkshopItem item, string changeNote)
    {
        var upload = new WorkshopItemUpload();
        upload.ItemId = item.Id;
        upload.Title = item.Title;
        upload.Description = item.Description;
        upload.ChangeNote = changeNote;
        // Null metadata leaves the item's existing metadata unchanged when the upload is applied.
        upload.Metadata = null;
        upload.Tags = item.Tags;
        upload.ContentPath = item.Path;
        // The preview path may be null, in which case no preview is set during the update.
        upload.PreviewPath = GetThumbPath(item.Path);
        // A known visibility becomes a non-negative number, so UpdateItem applies it.
        upload.Visibility = (int)item.Visibility;
        upload.Dependencies = item.Dependencies;
        return upload;
    }

    public static void WriteInfoFile(string itemDirectory, ulong itemId)
    {
        try
        {
            var infoFile = Path.Combine(itemDirectory, WorkshopIdFileName);
            // Stores the id as decimal text, which ReadInfoFileInternal parses back.
            File.WriteAllText(infoFile, itemId.ToString());
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    public static ulong ReadInfoFile(string itemDirectory)
    {
        var infoFile = Path.Combine(itemDirectory, WorkshopIdFileName);
        return ReadInfoFileInternal(infoFile);
    }

    public static ulong ReadInfoFile(string itemDirectory, out System.DateTime lastWriteTimeUtc)
    {
        var infoFile = Path.Combine(itemDirectory, WorkshopIdFileName);
        ulong itemId = ReadInfoFileInternal(infoFile);

        // Without a readable id the time stays at its default and the file is not read.
        try { lastWriteTimeUtc = itemId == 0UL ? default : File.GetLastWriteTimeUtc(infoFile); }
        catch (System.Exception e) { lastWriteTimeUtc = default; Debug.LogException(e); }
        return itemId;
    }

    private static ulong ReadInfoFileInternal(string infoFile)
    {
        try
        {
            // A missing file, unparsable text or a read error all give 0.
            return File.Exists(infoFile) && ulong.TryParse(File.ReadAllText(infoFile), out ulong result) ? result : 0L;
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            return 0L;
        }
    }
}
