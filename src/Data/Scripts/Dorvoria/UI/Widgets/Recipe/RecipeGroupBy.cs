/*
 * Groups recipes for a selection UI and filters them to the selected group. Callers Add each
 * recipe, which records it and then creates or updates the group for its key. Sort then makes sure
 * one group is active, orders the groups with CompareGroup, drops recipes outside ActiveGroup and
 * orders the rest with CompareRecipe. Subclasses supply the key, the group contents and the group
 * order: one groups by output category and one by output item. Keys are compared by reference
 * throughout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class RecipeGroupBy<T> : RecipeGrouping, IComparer<RecipeGroup>, IComparer<Recipe> where T : class
{
    protected abstract T ActiveGroup { get; set; }

    private Predicate<Recipe> m_isInactive;

    public RecipeGroupBy()
    {
        // Caching the method group as one delegate spares RemoveAll a new delegate allocation on
        // each Sort.
        m_isInactive = IsInactive;
    }

    protected abstract RecipeGroup GetGroup(T key, Recipe recipe);
    protected abstract T GetGroupKey(Recipe recipe);
    protected abstract int CompareGroup(T x, T y);

    protected virtual int CompareRecipe(Recipe x, Recipe y)
    {
        // Lower Order comes first; ties go by output item name ignoring case, so "axe" sorts
        // before "Bolt".
        int cmp = x.Order.CompareTo(y.Order);
        if (cmp == 0)
        {
            return string.Compare(x.Output.Item?.name, y.Output.Item?.name, StringComparison.OrdinalIgnoreCase);
        }
        return cmp;
    }

    /// <inheritdoc />
    public override void Add(Recipe recipe, RecipeGroupingData data)
    {
        // Every recipe is kept here for now; Sort later removes those outside the active group.
        data.ActiveRecipes.Add(recipe);

        T groupKey = GetGroupKey(recipe);
        foreach (ref RecipeGroup group in data.Groups.AsSpan())
        {
            // The object cast makes this a reference comparison. RecipeGroup is a struct, so the
            // ref loop lets the MarkedByQuest write reach the stored group. A group stays marked
            // once any of its recipes is highlighted.
            if (group.GroupingKey == (object)groupKey)
            {
                group.MarkedByQuest = group.MarkedByQuest || QuestHudHelper.IsHighligted(recipe.Output.Item, TaskFlags.Produce);
                return;
            }
        }

        data.Groups.Add(GetGroup(groupKey, recipe));
    }

    public override void SetActiveGroup(RecipeGroup group)
    {
        ActiveGroup = group.GroupingKey as T;
    }

    public override void Sort(RecipeGroupingData data)
    {
        // With no active group, the group added first becomes active, chosen before sorting. The
        // struct is copied, changed and written back into the list.
        if (!data.HasActiveGroup() && data.Groups.Count > 0)
        {
            RecipeGroup newActive = data.Groups[0];
            newActive.IsActive = true;
            ActiveGroup = newActive.GroupingKey as T;
            data.Groups[0] = newActive;
        }

        data.Groups.Sort(this);

        data.ActiveRecipes.RemoveAll(m_isInactive);
        data.ActiveRecipes.Sort(this);
    }

    private bool IsInactive(Recipe recipe)
    {
        // T is constrained to class, so != compares references.
        return GetGroupKey(recipe) != ActiveGroup;
    }

    int IComparer<RecipeGroup>.Compare(RecipeGroup x, RecipeGroup y)
    {
        return CompareGroup(x.GroupingKey as T, y.GroupingKey as T);
    }

    int IComparer<Recipe>.Compare(Recipe x, Recipe y)
    {
        return CompareRecipe(x, y);
    }
}

public class RecipeGroupByItemCategory : RecipeGroupBy<ItemCategory>
{
    [SerializeField, Tooltip("Currently selected category, default category can be specified here")] private ItemCategory m_activeCategory;

    protected override ItemCategory ActiveGroup
    {
        get => m_activeCategory;
        set => m_activeCategory = value;
    }

    /// <inheritdoc />
    public override void Add(Recipe recipe, RecipeGroupingData data)
    {
        // Recipes whose output has no category are skipped with a warning instead of being grouped
        // under null.
        if (recipe.Output.Item.Category == null)
        {
            Debug.LogWarning($"Item '{recipe.Output.Item.name}' has no category", recipe.Output.Item);
            return;
        }
        base.Add(recipe, data);
    }

    protected override RecipeGroup GetGroup(ItemCategory category, Recipe recipe)
    {
        return new RecipeGroup
        {
            Name = category.Name,
            Description = category.Description,
            Icon = category.Icon,
            IsActive = category == m_activeCategory,
            GroupingKey = category,
            MarkedByQuest = QuestHudHelper.IsHighligted(recipe.Output.Item, TaskFlags.Produce),
        };
    }

    protected override ItemCategory GetGroupKey(Recipe recipe)
    {
        return recipe.Output.Item.Category;
    }

    protected override int CompareGroup(ItemCategory x, ItemCategory y)
    {
        // A null category sorts last through int.MaxValue; with orders 2 and 5, the group with 2
        // comes first.
        int xOrdering = x?.ProductionSortOrder ?? int.MaxValue;
        int yOrdering = y?.ProductionSortOrder ?? int.MaxValue;

        return xOrdering.CompareTo(yOrdering);
    }
}

public class RecipeGroupByOutput : RecipeGroupBy<ItemDefinition>
{
    [SerializeField, Tooltip("Currently selected group, default group can be specified here")] private ItemDefinition m_activeGroup;

    protected override ItemDefinition ActiveGroup
    {
        get => m_activeGroup;
        set => m_activeGroup = value;
    }


    protected override RecipeGroup GetGroup(ItemDefinition output, Recipe recipe)
    {
        RecipeGroup group;
        group.Name = output.Name;
        group.Description = output.Description;
        group.Icon = output.Icon;
        // Only the group matching the selection stored at creation time starts active.
        group.IsActive = output == m_activeGroup;
        group.GroupingKey = output;
        group.MarkedByQuest = QuestHudHelper.IsHighligted(output, TaskFlags.Produce);
        return group;
    }

    protected override ItemDefinition GetGroupKey(Recipe recipe)
    {
        return recipe.Output.Item;
    }

    protected override int CompareGroup(ItemDefinition x, ItemDefinition y)
    {
        // Groups are ordered by item asset name ignoring case; a null name sorts before any other.
        return string.Compare(x?.name, y?.name, StringComparison.OrdinalIgnoreCase);
    }
}
