/*
 * Static helpers for mod items: they convert multiplayer modes to and from tag strings, build tag
 * arrays, choose and locate a mod's persistent data folder, write or read build-time metadata, and
 * load a mod manifest from its folder. GetMultiplayerModeTag and TryGetMultiplayerMode use the
 * same four strings, so a change to one must be matched in the other. LoadManifest wraps
 * TryLoadManifest and uses a default manifest built from the id when the file is missing or fails
 * to load.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Provide methods for common mod-related operations.
/// </summary>
public static class ModUtils
{
    public static readonly string ManifestFileName = ".manifest.json";
    /// <summary>
    /// Top-level folder under persistentDataPath that holds every mod's persistent folder.
    /// GetPersistentDirPath uses this field for that level, not its parameter of the same name,
    /// which only picks the inner folder.
    /// </summary>
    public static readonly string PersistentDirName = "PersistentModData";

    /// <summary>
    /// Check if the game is running locally, that is, in clientOnly or serverOnly mode.
    /// </summary>
    public static bool IsLocal(this ModMultiplayerMode mode)
    {
        return mode == ModMultiplayerMode.ClientOnly ||
               mode == ModMultiplayerMode.ServerOnly;
    }

    /// <summary>
    /// Retrieve tag name of the game mode.
    /// </summary>
    public static string GetMultiplayerModeTag(ModMultiplayerMode mode)
    {
        switch (mode)
        {
            case ModMultiplayerMode.SinglePlayer: return "SinglePlayer";
            case ModMultiplayerMode.ServerOnly: return "Server";
            case ModMultiplayerMode.ClientOnly: return "Client";
            case ModMultiplayerMode.ClientServer: return "ClientServer";
            // A null result tells CreateTags to add no mode tag.
            default: return null;
        }
    }

    /// <summary>
    /// Try to resolve tag name to a game mode.
    /// </summary>
    public static bool TryGetMultiplayerMode(string tag, out ModMultiplayerMode mode)
    {
        if (tag == "SinglePlayer")
        {
            mode = ModMultiplayerMode.SinglePlayer;
            return true;
        }

        if (tag == "Server")
        {
            mode = ModMultiplayerMode.ServerOnly;
            return true;
        }

        if (tag == "Client")
        {
            mode = ModMultiplayerMode.ClientOnly;
            return true;
        }

        if (tag == "ClientServer")
        {
            mode = ModMultiplayerMode.ClientServer;
            return true;
        }

        // On failure the out value is ClientServer, the same fallback GetMultiplayerMode uses.
        mode = ModMultiplayerMode.ClientServer;
        return false;
    }

    /// <summary>
    /// Retrieve multiplayer mode of an item from its tags.
    /// </summary>
    public static ModMultiplayerMode GetMultiplayerMode(ArrayReader<string> tags)
    {
        // The first recognised tag wins, so tags {"Client", "Server"} give ClientOnly; tags with
        // no mode tag give ClientServer.
        foreach (var tag in tags)
        {
            if (TryGetMultiplayerMode(tag, out var mode))
            {
                return mode;
            }
        }

        return ModMultiplayerMode.ClientServer;
    }

    /// <summary>
    /// Each tag is prepended only if it is not already present, and the category tag is prepended
    /// last so it ends up first. For example ("Paint job", ClientOnly, ["x"]) gives ["Paint job",
    /// "Client", "x"].
    /// </summary>
    public static string[] CreateTags(string categoryTag, ModMultiplayerMode mode, string[] customTags)
    {
        var tags = customTags;

        if (!string.IsNullOrEmpty(GetMultiplayerModeTag(mode)) &&
            !tags.Contains(GetMultiplayerModeTag(mode)))
        {
            tags = tags.Prepend(GetMultiplayerModeTag(mode));
        }
        
        if (!string.IsNullOrEmpty(categoryTag) &&
            !tags.Contains(categoryTag))
        {
            tags = tags.Prepend(categoryTag);
        }

        return tags;
    }

    public static string GetPersistentDirPath(ModId id, string uniqueModId, string persistentDirName)
    {
        return Path.Combine(Application.persistentDataPath, PersistentDirName,
            GetPersistentDirName(id, uniqueModId, persistentDirName));
    }

    /// <summary>
    /// Names are tried in priority order: the explicit folder name, then the unique mod id, then
    /// the numeric id. When the numeric id is 0, the first character of LocalDir is replaced with
    /// an underscore, so "/MyMod" becomes "_MyMod".
    /// </summary>
    public static string GetPersistentDirName(ModId id, string uniqueModId, string persistentDirName)
    {
        // String based name takes priority
        if (!string.IsNullOrEmpty(persistentDirName))
        {
            return persistentDirName;
        }

        if (!string.IsNullOrEmpty(uniqueModId))
        {
            return uniqueModId;
        }

        if (id.Id == 0)
        {
            return "_" + id.LocalDir.Substring(1);
        }

        return id.Id.ToString();
    }

    /// <summary>
    /// GetBuildTime reads back only the "BuildTimestamp" form; a "BuildDateTime" entry is never
    /// parsed by it.
    /// </summary>
    public static ModMetaData GetBuildTimeMetadata(DateTimeOffset utcBuildTime, bool asUnixTimestamp)
    {
        if (asUnixTimestamp)
        {
            return new ModMetaData("BuildTimestamp", utcBuildTime.ToUnixTimeMilliseconds().ToString());
        }
        
        return new ModMetaData("BuildDateTime", utcBuildTime.ToString("yyyy-MM-dd HH:mm:ss zzz"));
    }

    public static DateTimeOffset GetBuildTime(this ModManifest manifest)
    {
        foreach (var m in manifest.Metadata.OrEmpty())
        {
            if (m.Key == "BuildTimestamp" && 
                long.TryParse(m.Value, out var unixTimestamp))
            {
                return DateTimeOffset.FromUnixTimeMilliseconds(unixTimestamp);
            }
        }
        
        // Returned when no "BuildTimestamp" entry parses as a long.
        return DateTimeOffset.MinValue;
    }

    public static bool TryLoadManifest(string modDir, out ModManifest manifest)
    {
        // A missing file returns false without logging. Errors from reading, JSON parsing or
        // Validate are logged together with the folder and also end in false.
        try
        {
            var manifestFilePath = Path.Combine(modDir, ManifestFileName);
            if (File.Exists(manifestFilePath))
            {
                manifest = ModManifest.Validate(JsonUtility.FromJson<ModManifest>(
                    File.ReadAllText(manifestFilePath)));
                return true;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(new InvalidOperationException("Error loading mod manifest: " + modDir, e));
        }
        
        manifest = default;
        return false;
    }

    public static ModManifest LoadManifest(string modDir, ModId id)
    {
        if (!TryLoadManifest(modDir, out var manifest))
        {
            manifest = ModManifest.CreateDefault(id);
        }
        return manifest;
    }
}
