/*
 * Builds a set of read-only lookups over the assets returned by RuntimeAssetDatabase. It covers
 * production modules found on item prefabs, definitions keyed by name, recipes grouped by output
 * item, subparts grouped by slot name, and tutorials keyed by name. The constructor fills every
 * field from static helpers that read only the asset database, so their order does not matter.
 * GameResourcesExtensions supplies the grouping used for recipes. It groups a sequence, logs each
 * member of a null-key group and drops that group, and can optionally sort each group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rock;
using Rock.Text;
using UnityEngine;

public class GameResources : RuntimeAssetCache<GameResources>
{
    public readonly ArrayReader<ProductionModule> ProductionModules;
    public readonly DictionaryReader<string, Property> PropertyLookup;
    public readonly DictionaryReader<string, PlayerStatDefinition> PlayerStatLookup;
    public readonly DictionaryReader<string, HudNotification> HudNotifications;
    public readonly DictionaryReader<ItemDefinition, Recipe[]> RecipesByOutput;
    public readonly DictionaryReader<string, Subpart[]> SubpartSlotLookup;
    public readonly DictionaryReader<StringSpan, SidescreenTutorial> Tutorials;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Init()
    {
        // Reads the inherited static Version before the first scene loads; GC.KeepAlive gives that
        // read a use so it is not dropped as dead code.
        GC.KeepAlive(Version);
    }

    protected static ArraySlice<TAsset> Get<TAsset>() where TAsset : Definition
    {
        return RuntimeAssetDatabase.Get<TAsset>();
    }

    /// <summary>
    /// Scans every prefab of every item. An item with two prefabs that both carry T adds two
    /// entries, and items without T add none.
    /// </summary>
    protected static ArrayReader<T> GetItemsWithComponent<T>() where T : Component
    {
        var result = new List<T>();
        foreach (var item in Get<ItemDefinition>())
        {
            foreach (var prefab in item.Prefabs)
            {
                if (prefab.TryGetComponent(out T component))
                {
                    result.Add(component);
                }
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Maps each slot name to the subparts that declare it, so a subpart with slots "A" and "B"
    /// appears in both arrays. Null subparts are logged against their item and skipped, and null
    /// slot names are skipped. Each array is sorted by asset name, so "Wheel" gets [Axle, Rim]
    /// whatever order the items came in.
    /// </summary>
    static Dictionary<string, Subpart[]> GetSubpartLookup()
    {
        var result = new Dictionary<string, List<Subpart>>(16);
        foreach (var item in Get<ItemDefinition>())
        {
            foreach (var subpart in item.GetSubparts())
            {
                if (subpart == null)
                {
                    Debug.LogError($"Subpart has null prefab: {item}", item);
                    continue;
                }

                foreach (var slot in subpart.SlotNames)
                {
                    if (slot == null) continue;
                    result.GetOrCreate(slot).Add(subpart);
                }
            }
        }

        return result.ToDictionary(s => s.Key, s => s.Value.OrderBy(x => x.name).ToArray());
    }

    /// <summary>
    /// Keys each asset with keySelector and skips keys that IsNull reports as null. When two assets
    /// share a key, the one later in the database overwrites the earlier.
    /// </summary>
    static DictionaryReader<TKey, TValue> GetLookup<TKey, TValue>(Func<TValue, TKey> keySelector) where TValue : Definition
    {
        var list = Get<TValue>();
        var result = new Dictionary<TKey, TValue>(list.Count);
        foreach (var x in list)
        {
            var key = keySelector(x);
            if (key.IsNull() == false)
            {
                result[key] = x;
            }
        }
        return result;
    }

    public GameResources()
    {
        ProductionModules = GetItemsWithComponent<ProductionModule>();
        PropertyLookup = GetLookup<string, Property>(s => s.name);
        PlayerStatLookup = GetLookup<string, PlayerStatDefinition>(s => s.name);
        HudNotifications = GetLookup<string, HudNotification>(s => s.name);
        // The cast binds this to the ToLookup extension below, giving each output item all the
        // recipes that make it. Recipes whose output item is null are warned about and left out.
        RecipesByOutput = ((IEnumerable<Recipe>)Get<Recipe>()).ToLookup(s => s.Output.Item);
        SubpartSlotLookup = GetSubpartLookup();
        Tutorials = GetLookup<StringSpan, SidescreenTutorial>(s => s.name);
    }
}

public static class GameResourcesExtensions
{
    /// <summary>
    /// Runs each source through selectMany before filtering, so keys and ordering come from the
    /// inner values, not from the sources.
    /// </summary>
    public static Dictionary<TKey, TValue[]> ToLookupOrder<TKey, TValue, TSelect, TOrder>(this IEnumerable<TSelect> list, Func<TSelect, IEnumerable<TValue>> selectMany, Func<TValue, bool> filter, Func<TValue, TKey> groupBy, Func<TValue, TOrder> orderBy)
    {
        return list.SelectMany(selectMany).Where(filter).GroupBy(groupBy).ToDictionarySafe(orderBy);
    }

    public static Dictionary<TKey, TValue[]> ToLookupOrder<TKey, TValue, TOrder>(this IEnumerable<TValue> list, Func<TValue, bool> filter, Func<TValue, TKey> groupBy, Func<TValue, TOrder> orderBy)
    {
        return list.Where(filter).GroupBy(groupBy).ToDictionarySafe(orderBy);
    }

    public static Dictionary<TKey, TValue[]> ToLookupOrder<TKey, TValue, TOrder>(this IEnumerable<TValue> list, Func<TValue, TKey> groupBy, Func<TValue, TOrder> orderBy)
    {
        return list.GroupBy(groupBy).ToDictionarySafe(orderBy);
    }

    public static Dictionary<TKey, TValue[]> ToLookup<TKey, TValue>(this IEnumerable<TValue> list, Func<TValue, bool> filter, Func<TValue, TKey> groupBy)
    {
        return list.Where(filter).GroupBy(groupBy).ToDictionarySafe();
    }

    public static Dictionary<TKey, TValue[]> ToLookup<TKey, TValue>(this IEnumerable<TValue> list, Func<TValue, TKey> groupBy)
    {
        return list.GroupBy(groupBy).ToDictionarySafe();
    }

    /// <summary>
    /// GroupBy yields distinct keys, so ToDictionary cannot hit a duplicate; the only groups
    /// removed are those IsValid rejects.
    /// </summary>
    static Dictionary<TKey, TValue[]> ToDictionarySafe<TKey, TValue>(this IEnumerable<IGrouping<TKey, TValue>> enumerable)
    {
        return enumerable.Where(s => IsValid(s)).ToDictionary(s => s.Key, s => s.ToArray());
    }

    static Dictionary<TKey, TValue[]> ToDictionarySafe<TKey, TValue, TOrder>(this IEnumerable<IGrouping<TKey, TValue>> enumerable, Func<TValue, TOrder> orderBy)
    {
        return enumerable.Where(s => IsValid(s)).ToDictionary(s => s.Key, s => s.OrderBy(orderBy).ToArray());
    }

    /// <summary>
    /// Logs one warning per element of a null-key group, using the element as the log context when
    /// it is a Unity object, so each unkeyed asset can be located.
    /// </summary>
    static bool IsValid<TKey, TValue>(IGrouping<TKey, TValue> s)
    {
        if (s.Key.IsNull())
        {
            foreach (var x in s)
            {
                Debug.LogWarning($"Grouping key is null for: {x}", x as UnityEngine.Object);
            }
            return false;
        }
        return true;
    }
}
