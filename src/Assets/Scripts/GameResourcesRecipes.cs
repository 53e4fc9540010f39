/*
 * Caches the recipe and unlock-group assets and derives two views from them: the recipes that no
 * unlock group lists, and, for each item, the unlock groups that include it. Each field
 * initializer reads the asset database directly, so none depends on another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rock;

public class GameResourcesRecipes : RuntimeAssetCache<GameResourcesRecipes>
{
    public readonly ArrayReader<Recipe> Recipes = ((IEnumerable<Recipe>)Get<Recipe>()).ToArray();
    public readonly ArrayReader<RecipeUnlockGroup> UnlockGroups = ((IEnumerable<RecipeUnlockGroup>)Get<RecipeUnlockGroup>()).ToArray();
    public readonly HashSetReader<Recipe> DefaultRecipes = CreateDefaultRecipes();
    public readonly MultiDictionary<ItemDefinition, RecipeUnlockGroup>.Reader UnlockLookup = CreateLookup();

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Init()
    {
        GC.KeepAlive(Version);
    }

    protected static ArraySlice<TAsset> Get<TAsset>() where TAsset : Definition
    {
        return RuntimeAssetDatabase.Get<TAsset>();
    }

    /// <summary>
    /// Starts from every recipe and removes each one named by any unlock group. For example,
    /// recipes A, B and C with one group listing B leave {A, C}. Groups with a null Recipes array
    /// are skipped.
    /// </summary>
    static HashSet<Recipe> CreateDefaultRecipes()
    {
        var hash = new HashSet<Recipe>(Get<Recipe>());
        foreach (var unlock in Get<RecipeUnlockGroup>())
        {
            if (unlock.Recipes == null) continue;
            foreach (var recipe in unlock.Recipes)
            {
                hash.Remove(recipe);
            }
        }
        return hash;
    }

    /// <summary>
    /// An item listed by several groups maps to all of them.
    /// </summary>
    static MultiDictionary<ItemDefinition, RecipeUnlockGroup> CreateLookup()
    {
        var result = new MultiDictionary<ItemDefinition, RecipeUnlockGroup>();
        foreach (var group in Get<RecipeUnlockGroup>())
        {
            foreach (var item in group.Items)
            {
                result.Add(item, group);
            }
        }
        return result;
    }
}
