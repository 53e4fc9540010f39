using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>Reads and writes save data as JSON files (see <see cref="JsonSettings.Save"/>).</summary>
public static class PersistenceJsonExtensions
{
    private static JsonSerializer CreateSerializer() => JsonSerializer.Create(JsonSettings.Save);

    /// <summary>Writes the data with its type name, so that <see cref="ReadFromFile"/> gives it back as the same type.</summary>
    public static void WriteToFile(this Data data, string path)
    {
        using (var writer = File.CreateText(path))
            CreateSerializer().Serialize(writer, data, typeof(Data));
    }

    /// <summary>Null when the file holds data of an unknown type; throws when it can't be read.</summary>
    public static Data ReadFromFile(this string path)
    {
        using (var reader = File.OpenText(path))
            return Read(reader);
    }

    public static Data Read(TextReader reader)
    {
        using (var json = new JsonTextReader(reader))
            return CreateSerializer().Deserialize<Data>(json);
    }

    public static JObject ReadFromFileLinq(string path)
    {
        using (var reader = new JsonTextReader(File.OpenText(path)))
            return JObject.Load(reader);
    }

    public static void WriteToFileLinq(JToken root, string path)
    {
        File.WriteAllText(path, root.ToString(JsonSettings.Save.Formatting));
    }

    /// <summary>
    /// The scene, version and settings of a saved game without its objects. A save that can't be read gives data of version 0,
    /// which no version of the game accepts.
    /// </summary>
    public static DataSceneBase ReadSceneBaseData(string path)
    {
        DataSceneBase result = null;
        try
        {
            var root = ReadFromFileLinq(path);
            root.Remove("$type");
            result = root.ToObject<DataSceneBase>(CreateSerializer());
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
        {
            Debug.LogWarning($"Saved game {path} can't be read: {e.Message}");
        }
        result = result ?? new DataSceneBase();
        result.Version = result.Version ?? "0";
        return result;
    }
}
