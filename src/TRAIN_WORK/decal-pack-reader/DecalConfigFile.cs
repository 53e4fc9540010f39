using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Text file used to describe decal pack. It contain content of the decal pack.
/// </summary>
public static class DecalConfigFile {
    /// <summary>
    /// The name of the config file
    /// </summary>
    public const string ConfigFileName = ".config";

    /// <summary>
    /// Saves key value pairs to the decal pack config file
    /// </summary>
    public static void Save(string dir, ReadOnlySpan<KeyValuePair<ulong, string>> keyValuePairs) {
        try {
            string[] lines = new string[keyValuePairs.Length];

            for (int i = 0; i < keyValuePairs.Length; i++) {
                var pair = keyValuePairs[i];
                lines[i] = pair.Key + " " + pair.Value;
            }

            File.WriteAllLines(Path.Combine(dir, ConfigFileName), lines);
        } catch (Exception e) {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Reads the decal pack config file into a dictionary
    /// </summary>
    public static Dictionary<ulong, string> Load(string dir) {
        Dictionary<ulong, string> dictionary = new Dictionary<ulong, string>(8);
        Load(dir, dictionary);

        return dictionary;
    }

    /// <summary>
    /// Reads the decal pack config file into a dictionary
    /// Parameters:<br/>
    /// dir: the directory of the decal pack<br/>
    /// result: the dictionary in which the result will be written into
    /// </summary>
    public static void Load(string dir, Dictionary<ulong, string> result) {
        foreach (string line in ReadLines(dir)) {
            if (TryParseLine(line, out ulong id, out string name) && TryCombineInDir(dir, name, out string path)) {
                result[id] = path;
            }
        }
    }

    private static bool TryCombineInDir(string dir, string name, out string path) {
        path = Path.Combine(dir, name);

        try {
            string root = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        } catch (Exception) {
            return false;
        }
    }

    /// <summary>
    /// Reads the decal pack config file into a list of key value pairs
    /// </summary>
    public static Span<KeyValuePair<ulong, string>> LoadNamePairs(string dir) {
        string[] lines = ReadLines(dir);
        ArrayList<KeyValuePair<ulong, string>> result = new ArrayList<KeyValuePair<ulong, string>>(lines.Length);

        foreach (string line in lines) {
            if (TryParseLine(line, out ulong id, out string name)) {
                result.Add(new KeyValuePair<ulong, string>(id, name));
            }
        }

        return result.AsSpan();
    }

    private static bool TryParseLine(string line, out ulong id, out string name) {
        string[] split = line.Split(' ', 2, StringSplitOptions.None);

        if (split.Length > 1 && ulong.TryParse(split[0], out id)) {
            name = split[1];
            return true;
        }

        id = 0;
        name = null;
        return false;
    }

    private static string[] ReadLines(string dir) {
        try {
            string configFile = Path.Combine(dir, ConfigFileName);

            if (File.Exists(configFile)) {
                return File.ReadAllLines(configFile);
            }
        } catch (Exception e) {
            Debug.LogException(e);
        }

        return EmptyArray<string>.Value;
    }
}
