using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Input action lookup</summary>
public class InputActionCache : RuntimeAssetCache<InputActionCache>
{
    /// <summary>Dictionary of actions by name</summary>
    public readonly DictionaryReader<string, InputActionDefinition> Actions = GetLookup<string, InputActionDefinition>(s => s.Action.name, StringComparer.OrdinalIgnoreCase);

    /// <summary>Get asset lookup</summary>
    /// <typeparam name="TKey">Key type</typeparam>
    /// <typeparam name="TValue">Value type</typeparam>
    /// <param name="keySelector">Key selector</param>
    /// <param name="comparer">Key comparer</param>
    /// <returns>Assets by key</returns>
    private static DictionaryReader<TKey, TValue> GetLookup<TKey, TValue>(Func<TValue, TKey> keySelector, IEqualityComparer<TKey> comparer) where TValue : Definition
    {
        var dictionary = new Dictionary<TKey, TValue>(RuntimeAssetDatabase.Get<TValue>().Count, comparer);

        foreach (var item in RuntimeAssetDatabase.Get<TValue>())
        {
            TKey key = keySelector(item);
            if (!key.IsNull())
                dictionary[key] = item;
        }

        return dictionary;
    }
}
