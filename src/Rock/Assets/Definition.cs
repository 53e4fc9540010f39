using System;
using UnityEngine;

/// <summary>Game data asset identified by a stable asset id (saved games and the network refer to it by the id).</summary>
public abstract class Definition : LocalizedScriptableObject
{
    [SerializeField, ReadOnlyField]
    private GUID m_assetId;

    public GUID AssetId => m_assetId;

    /// <summary>A new definition gets a unique asset id.</summary>
    protected virtual void Reset()
    {
        if (m_assetId == default)
            m_assetId = GUID.Parse(Guid.NewGuid().ToString("N"));
    }

    /// <summary>Creates a definition at runtime (e.g. by a mod) with the given asset id.</summary>
    public static T Create<T>(GUID assetId) where T : Definition
    {
        var definition = CreateInstance<T>();
        definition.m_assetId = assetId;
        definition.name = typeof(T).Name + " " + assetId;
        return definition;
    }
}

/// <summary>Reference to an asset kept by its GUID, resolved in the editor only.</summary>
[Serializable]
public struct EditorAssetReference<T> where T : UnityEngine.Object
{
    public GUID Guid;
}

/// <summary>Reference to a streaming asset (a file loaded at runtime) kept by its GUID.</summary>
[Serializable]
public struct StreamingAssetReference
{
    public GUID Guid;
}

/// <summary>Prefab exposed to saved games, the network and mods under its asset id.</summary>
[DisallowMultipleComponent]
public class ExposedPrefab : MonoBehaviour
{
    [SerializeField, ReadOnlyField]
    private GUID m_assetId;

    public GUID AssetId => m_assetId;
}
