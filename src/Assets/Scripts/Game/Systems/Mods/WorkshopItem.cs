/*
 * Holds one Workshop item's details as SubscribedItems fills them in, with helpers for update
 * timestamps, whether the installed copy is current, and case-insensitive tag checks and edits.
 */
using System;
using Steamworks;
using UnityEngine;

public struct WorkshopItem
{
    /// <summary>
    /// An extra flag on State that SubscribedItems sets on items it keeps across a refresh;
    /// LoadResults clears it by overwriting State.
    /// </summary>
    public const EItemState StatePendingUpdate = (EItemState)16384;

    public ulong Id;
    public string LocalDir;

    public string Title;
    public string Description;

    public EItemState State;
    public ERemoteStoragePublishedFileVisibility Visibility;
    public ulong Size;

    public string Path;
    /// <summary>
    /// Unix seconds of the last Workshop update, compared with InstalledVersion to decide
    /// IsUpToDate.
    /// </summary>
    public long Version;
    public long InstalledVersion;
    public ulong Owner;
    public string Metadata;
    public string[] Tags;
    public Texture2D Preview;
    public ModId[] Dependencies;

    public DateTimeOffset LastUpdated
    {
        get { return DateTimeOffset.FromUnixTimeSeconds(Version); }
    }

    public DateTimeOffset InstalledUpdated
    {
        get { return DateTimeOffset.FromUnixTimeSeconds(InstalledVersion); }
    }

    public bool IsUpToDate
    {
        get { return Version == InstalledVersion; }
    }

    public ModId ModId
    {
        get { return new ModId(Id, LocalDir, Title); }
    }

    public bool IsLocal
    {
        get { return ModId.IsLocal; }
    }

    public bool HasTag(string tag)
    {
        // Tags must not be null; Empty and the loaded items both hold an array.
        foreach (var it in Tags)
        {
            if (it.Equals(tag, StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    public bool HasAllTags(ArrayReader<string> tags)
    {
        // An empty tag list returns true.
        foreach(var tag in tags)
        {
            if (!HasTag(tag)) return false;
        }
        return true;
    }

	public bool HasAnyTag(ArrayReader<string> tags)
    {
        // An empty tag list returns false.
        foreach(var tag in tags)
        {
            if (HasTag(tag)) return true;
        }
        return false;
    }

    public void ClearTag(string tag)
    {
        // Walks backward so removing an entry does not skip the one after it; every
        // case-insensitive match is removed.
        for (int i = Tags.Length - 1; i >= 0; i--)
        {
            if (Tags[i].Equals(tag, StringComparison.OrdinalIgnoreCase))
                ArrayHelper.RemoveAt(ref Tags, i);
        }
    }

    public void SetTag(string tag)
    {
        // Null or empty tags are ignored, as are tags already present under any casing.
        if (string.IsNullOrEmpty(tag)) return;
        for (int i = Tags.Length - 1; i >= 0; i--)
        {
            if (Tags[i].Equals(tag, StringComparison.OrdinalIgnoreCase))
                return;
        }
        Tags = ArrayHelper.Append(Tags, tag);
    }

    public override string ToString()
    {
        string title = Title ?? "-no name-";
        string localInfo = IsLocal ? " (local)" : string.Empty;
        return string.Format("{0}, {1}{2}", Id, title, localInfo);
    }

    /// <summary>
    /// Tags starts as an empty array so the tag helpers work on new entries.
    /// </summary>
    public static readonly WorkshopItem Empty = new WorkshopItem() { Tags = EmptyArray<string>.Value };
}
