using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The game's definitions and exposed prefabs by asset id, filled from the loaded game data bundles and by mods
/// (<see cref="GameDataLoader"/>, GameMod); the lists by type are made again after an asset is added.
/// </summary>
public static class RuntimeAssetDatabase
{
    private static readonly List<Definition> m_definitionList = new List<Definition>();
    private static readonly Dictionary<GUID, Definition> m_definitions = new Dictionary<GUID, Definition>();
    private static readonly Dictionary<GUID, ExposedPrefab> m_prefabs = new Dictionary<GUID, ExposedPrefab>();
    private static readonly HashSet<GUID> m_excludedFromBuild = new HashSet<GUID>();
    private static readonly Dictionary<Type, Array> m_byType = new Dictionary<Type, Array>();

    /// <summary>Changes whenever the definitions served change.</summary>
    public static int Version { get; private set; }

    public static void Add(Object asset)
    {
        if (asset is GameObject gameObject)
            asset = gameObject.GetComponent<ExposedPrefab>();

        if (asset is Definition definition)
        {
            if (m_definitions.TryGetValue(definition.AssetId, out var previous))
                m_definitionList.Remove(previous);
            m_definitions[definition.AssetId] = definition;
            m_definitionList.Add(definition);
            m_byType.Clear();
            Version++;
        }
        else if (asset is ExposedPrefab prefab)
        {
            m_prefabs[prefab.AssetId] = prefab;
        }
    }

    public static bool TryGetDefinition<T>(GUID assetId, out T definition) where T : Definition
    {
        definition = !m_excludedFromBuild.Contains(assetId) && m_definitions.TryGetValue(assetId, out var found) ? found as T : null;
        return definition != null;
    }

    public static bool TryGetPrefab(GUID assetId, out ExposedPrefab prefab) => m_prefabs.TryGetValue(assetId, out prefab) && prefab != null;

    /// <summary>All definitions of the type (derived types included), in the order they were added.</summary>
    public static ArraySlice<T> Get<T>() where T : Definition
    {
        if (!m_byType.TryGetValue(typeof(T), out var array))
        {
            var list = new List<T>();
            foreach (var definition in m_definitionList)
                if (definition is T match && !m_excludedFromBuild.Contains(definition.AssetId))
                    list.Add(match);
            m_byType[typeof(T)] = array = list.ToArray();
        }
        return (T[])array;
    }

    /// <summary>Whether the definition is part of the game (served by the database); true unless excluded.</summary>
    public static bool IsEnabledInBuild(GUID assetId) => !m_excludedFromBuild.Contains(assetId);

    public static void EnableInBuild(GUID assetId, bool enabled)
    {
        if (enabled ? m_excludedFromBuild.Remove(assetId) : m_excludedFromBuild.Add(assetId))
        {
            m_byType.Clear();
            Version++;
        }
    }
}
