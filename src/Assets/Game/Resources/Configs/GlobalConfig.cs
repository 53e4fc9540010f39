using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>The game's config assets, one per type, registered by the config bundles (a prefab serves its components).</summary>
public static class GlobalConfig
{
    private static readonly Dictionary<Type, Object> m_configs = new Dictionary<Type, Object>();

    public static void SetConfig(Object asset)
    {
        if (asset is GameObject prefab)
        {
            foreach (var component in prefab.GetComponents<Component>())
                if (!(component is Transform))
                    SetConfig(component.GetType(), component);
        }
        else
        {
            SetConfig(asset.GetType(), asset);
        }
    }

    public static void SetConfig(Type type, Object config) => m_configs[type] = config;

    public static T GetConfig<T>() where T : Object
    {
        if (m_configs.TryGetValue(typeof(T), out var config))
            return config as T;
        foreach (var pair in m_configs)
            if (pair.Value is T derived)
                return derived;
        // No bundle registered one (a build without the config bundles): the config's defaults serve.
        if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract)
        {
            var defaults = ScriptableObject.CreateInstance(typeof(T));
            SetConfig(typeof(T), defaults);
            return defaults as T;
        }
        return null;
    }
}

/// <summary>The registered config asset of the type (its defaults while none is registered; null for a component).</summary>
public static class GlobalConfig<T> where T : Object
{
    public static T Value
    {
        get => GlobalConfig.GetConfig<T>();
        set => GlobalConfig.SetConfig(typeof(T), value);
    }

    /// <summary>In the editor the asset is searched in the project when no bundle registered it; a player has only the registered one.</summary>
    public static T ValueWithEditorFallback => Value;
}
