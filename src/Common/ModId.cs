/*
 * Identifies a mod by a numeric Steam Workshop id, by a local directory path, or by an editor
 * asset GUID stored as a path with a "/?" prefix. Serialize writes the id followed by the path,
 * and Deserialize splits the string at the first '/' to recover both parts. Equality and hashing
 * use only Id and LocalDir, with null and empty paths treated alike.
 */
using System;
using Rock.Collections;
using Steamworks;
using UnityEngine;

[Serializable]
public struct ModId : IEquatable<ModId>, IComparable<ModId>
{
    public ulong Id;
    public string LocalDir;
    public string DebugName;

    public bool IsLocal
    {
        get { return !string.IsNullOrEmpty(LocalDir); }
    }

    public bool IsEditorAsset
    {
        get { return LocalDir != null && LocalDir.StartsWith("/?"); }
    }

    public bool IsValid
    {
        // A zero id with a path that lacks a leading '/' is invalid, even though IsLocal is true
        // for it.
        get { return Id != 0 || LocalDir != null && LocalDir.StartsWith("/"); }
    }

    public ModId(ulong id, string debugName = null)
        : this(id, null, debugName) { }

    public ModId(string localDir, string debugName)
        : this(0, localDir, debugName) { }

    public ModId(GUID editorAssetGuid, string debugName)
        : this(0, "/?" + editorAssetGuid, debugName) { }

    public ModId(ulong id, string localDir, string debugName)
    {
        Id       = id;
        LocalDir = localDir;
        DebugName= debugName;
    }
    
    public bool TryGetEditorAsset(out GUID guid)
    {
        // Substring(2) strips the "/?" prefix before parsing the GUID.
        if (IsEditorAsset && GUID.TryParse(LocalDir.Substring(2), out guid))
            return true;
        
        guid = default;
        return false;
    }

    public static string Serialize(ModId modId)
    {
        if (modId.IsLocal)
        {
            // Example: id 0 with path "/mods/a" gives "0/mods/a", which Deserialize splits at
            // index 1 back into 0 and "/mods/a".
            return modId.Id + modId.LocalDir;
        }

        return modId.Id.ToString();
    }

    public static ModId Deserialize(string modIdString)
    {
        // modIdString must not be null.
        var indexOf = modIdString.IndexOf('/');
        if (indexOf == 0)
        {
            // Non-steam path id
            return new ModId(0, modIdString, null);
        }
        
        if (indexOf < 0)
        {
            // Just id, no path
            if (ulong.TryParse(modIdString, out var id))
            {
                return new ModId(id, null);
            }

            // Unparsable input yields default, which has Id 0 and a null LocalDir, so IsValid is
            // false.
            return default;
        }

        // Id + path
        if (ulong.TryParse(modIdString.Substring(0, indexOf), out var idNumber))
        {
            return new ModId(idNumber, modIdString.Substring(indexOf), null);
        }

        return default;
    }

    public int CompareTo(ModId other)
    {
        var isLocal      = IsLocal;
        var otherIsLocal = other.IsLocal;
        // Local ids sort after all numeric ids and among themselves by ordinal path; numeric ids
        // sort by number.
        if (isLocal && otherIsLocal)
        {
            return string.CompareOrdinal(LocalDir, other.LocalDir);
        }

        if (isLocal)
        {
            return 1;
        }

        if (otherIsLocal)
        {
            return -1;
        }

        return Id.CompareTo(other.Id);
    }
    
    public override bool Equals(object obj)
    {
        if (obj is ModId other)
        {
            return Equals(other);
        }

        return false;
    }

    public bool Equals(ModId other)
    {
        if (other.Id == Id)
        {
            // Null and empty paths compare equal, matching the hash below.
            return (LocalDir ?? string.Empty) == (other.LocalDir ?? string.Empty);
        }

        return false;
    }

    public override int GetHashCode()
    {
        // DebugName is left out, so ids that differ only in debug name are equal and hash alike.
        return HashHelpers.Combine(Id.GetHashCode(), (LocalDir ?? string.Empty).GetHashCode());
    }

    public override string ToString()
    {
        var baseValue = Id.ToString();
        if (!string.IsNullOrEmpty(LocalDir))
        {
            baseValue += ", " + LocalDir;
        }

        if (!string.IsNullOrEmpty(DebugName))
        {
            baseValue += " [" + DebugName + "]";
        }

        return baseValue;
    }
    
    public static bool operator ==(ModId left, ModId right)
    {
        return left.Equals(right);
    }
    
    public static bool operator !=(ModId left, ModId right)
    {
        return !(left == right);
    }
    
    /// <summary>
    /// Only Id is kept, so any local path is lost in the conversion.
    /// </summary>
    public static implicit operator PublishedFileId_t(ModId id)
    {
        return new PublishedFileId_t(id.Id);
    }

    public static implicit operator ModId(PublishedFileId_t id)
    {
        return new ModId(id.m_PublishedFileId, null);
    }

}
