using System.Collections.Generic;
using UnityEngine.Networking;

/// <summary>Definitions that this game shares with every other player (not those of local-only mods).</summary>
public static class NetworkDefinitions
{
    public static readonly HashSet<Definition> LocalDefinitions = new HashSet<Definition>();

    public static void AddLocalAssets(ArrayReader<UnityEngine.Object> assets)
    {
        foreach (var asset in assets)
        {
            if (asset is Definition definition)
                LocalDefinitions.Add(definition);
        }
    }
}

/// <summary>
/// The shared definitions of a type sorted by asset id, so that every player numbers them alike: a definition goes over
/// the network as its number plus one, zero for none.
/// </summary>
public class NetworkDefinitionCollection<T> where T : Definition
{
    public readonly ArrayReader<T> Definitions;
    private readonly Dictionary<T, uint> m_ids = new Dictionary<T, uint>();

    public NetworkDefinitionCollection()
    {
        var definitions = new List<T>();
        foreach (var definition in RuntimeAssetDatabase.Get<T>())
        {
            if (definition != null && !NetworkDefinitions.LocalDefinitions.Contains(definition))
                definitions.Add(definition);
        }
        definitions.Sort((x, y) => x.AssetId.CompareTo(y.AssetId));
        for (int i = 0; i < definitions.Count; i++)
            m_ids[definitions[i]] = (uint)i + 1;
        Definitions = definitions.ToArray();
    }

    public void Serialize(NetworkWriter writer, T definition)
    {
        uint id = 0;
        if (definition != null)
            m_ids.TryGetValue(definition, out id);
        writer.WritePackedUInt32(id);
    }

    public T Deserialize(NetworkReader reader)
    {
        uint id = reader.ReadPackedUInt32();
        return id > 0 && id <= Definitions.Count ? Definitions[(int)id - 1] : null;
    }

    /// <summary>Reads a definition; false for none (the end of a list).</summary>
    public bool Deserialize(NetworkReader reader, out T definition)
    {
        definition = Deserialize(reader);
        return definition != null;
    }
}
