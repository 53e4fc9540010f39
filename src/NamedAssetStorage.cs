using System.Collections.Generic;
using UnityEngine;

/// <summary>Assets (windows, screens...) registered under a name by the game and by mods, found again by that name.</summary>
public static class NamedAssetStorage
{
    private static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

    public static void SetAsset<T>(string name, LazyLoadReference<T> asset) where T : Object => SetAsset(name, asset.asset);

    public static void SetAsset(string name, Object asset) => s_assets[name] = asset;

    /// <summary>The asset of the name, or its component of the type when the asset is a game object.</summary>
    public static bool TryGet<T>(string name, out T value) where T : Object
    {
        s_assets.TryGetValue(name ?? string.Empty, out var asset);
        value = asset as T ?? (asset is GameObject obj && typeof(Component).IsAssignableFrom(typeof(T)) ? obj.GetComponent(typeof(T)) as T : null);
        return value != null;
    }

    public static T GetValueOrDefault<T>(string name) where T : Object => TryGet(name, out T value) ? value : null;
}
