using System.IO;
using UnityEngine;

/// <summary>
/// Paths of the streaming assets by asset id, read from the index the build writes beside them
/// (StreamingAssetDatabase.txt: one "id path" line per file, the path relative to the streaming assets folder).
/// </summary>
public static class StreamingAssetDatabase
{
    public const string IndexFileName = "StreamingAssetDatabase.txt";

    private static Dictionary<GUID, string> m_paths;

    /// <summary>Path of the asset relative to the streaming assets folder; null when the index lacks it.</summary>
    public static string GetPath(GUID assetId)
    {
        if (m_paths == null)
            m_paths = ReadIndex(Path.Combine(Application.streamingAssetsPath, IndexFileName));
        return m_paths.TryGetValue(assetId, out var path) ? path : null;
    }

    private static Dictionary<GUID, string> ReadIndex(string indexPath)
    {
        var paths = new Dictionary<GUID, string>();
        if (!File.Exists(indexPath))
            return paths;
        foreach (var line in File.ReadAllLines(indexPath))
        {
            int separator = line.IndexOf(' ');
            if (separator > 0 && GUID.TryParse(line.Substring(0, separator), out var guid))
                paths[guid] = line.Substring(separator + 1).Trim();
        }
        return paths;
    }
}
