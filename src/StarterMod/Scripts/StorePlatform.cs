/*
 * Decides the store once, in the static constructor, from the trimmed text of Platform.info in the
 * data folder. Exactly "discord" selects Discord, while any other text, a missing file or a read
 * failure selects Steam.
 */
using System.IO;
using UnityEngine;

public static class StorePlatform {
    private const string PlatformFile = "Platform.info";
    private const string DiscordPlatform = "discord";

    public static readonly string CurrentId;
    public static readonly Kind Current;
    
    static StorePlatform() {
        CurrentId = GetPlatformText();

        if ( CurrentId == DiscordPlatform ) {
            Current = Kind.Discord;
        } else {
            Current = Kind.Steam;
        }
    }

    /// <summary>
    /// Any exception while reading is swallowed and yields null, as does a missing file.
    /// </summary>
    private static string GetPlatformText() {
        try {
            string path = Path.Combine( Application.dataPath, PlatformFile );

            if ( File.Exists( path ) ) {
                return File.ReadAllText( path ).Trim();
            }
        } catch {
            // ignored
        }

        return null;
    }

    public enum Kind {
        Steam,
        Discord
    }
}
