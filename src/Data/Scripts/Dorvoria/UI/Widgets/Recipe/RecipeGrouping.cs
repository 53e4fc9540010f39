/*
 * Defines the grouping component contract and the reusable buffer it fills. RecipeGroupingData
 * holds the recipe and group lists that RecipeGrouping.Add appends to and Sort reorders. Clear
 * empties both for the next rebuild and keeps their capacity.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class RecipeGrouping : MonoBehaviour, IRecipeGrouping
{
    public abstract void Add(Recipe recipe, RecipeGroupingData data);
    public abstract void SetActiveGroup(RecipeGroup group);
    public abstract void Sort(RecipeGroupingData data);
}

public class RecipeGroupingData
{
    private List<Recipe> m_recipes = new(64);

    public List<Recipe> ActiveRecipes => m_recipes;

    private List<RecipeGroup> m_groups = new(16);

    public List<RecipeGroup> Groups => m_groups;

    public void Clear()
    {
        m_groups.Clear();
        m_recipes.Clear();
    }

    public bool HasActiveGroup()
    {
        foreach (var group in m_groups)
        {
            if (group.IsActive)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasGroup(object key)
    {
        foreach (var group in m_groups)
        {
            // Uses a reference comparison on object, the same way RecipeGroupBy.Add matches
            // groups.
            if (group.GroupingKey == key)
            {
                return true;
            }
        }

        return false;
    }
}
