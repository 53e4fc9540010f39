/*
 * Sort key for recipes where lower means better: preferred first, then smaller category, then
 * smaller definition order, then running ones, then nearer by squared distance. MaxValue has the
 * worst value in every field, so it is not less than any key with a finite distance.
 */
using UnityEngine;

public struct RecipeOrder
{
    public bool Prefered;
    public int Category;
    public int DefinitionOrder;
    public bool IsRunning;
    public float DistSq;


    public static bool operator <(RecipeOrder lhs, RecipeOrder rhs)
    {
        if (lhs.Prefered != rhs.Prefered)
            return lhs.Prefered;

        if (lhs.Category != rhs.Category)
            return lhs.Category < rhs.Category;

        if (lhs.DefinitionOrder != rhs.DefinitionOrder)
            return lhs.DefinitionOrder < rhs.DefinitionOrder;

        if (lhs.IsRunning != rhs.IsRunning)
            return lhs.IsRunning;

        return lhs.DistSq < rhs.DistSq;
    }

    public static bool operator >(RecipeOrder lhs, RecipeOrder rhs) => rhs < lhs;
    /// <summary>
    /// Defined as not-less-than, so two equal keys satisfy both &gt;= and &lt;=.
    /// </summary>
    public static bool operator >=(RecipeOrder lhs, RecipeOrder rhs) => !(lhs < rhs);
    public static bool operator <=(RecipeOrder lhs, RecipeOrder rhs) => !(rhs < lhs);

    public static RecipeOrder MaxValue = new RecipeOrder
    {
        Prefered = false,
        Category = int.MaxValue,
        DefinitionOrder = int.MaxValue,
        IsRunning = false,
        DistSq = float.MaxValue
    };
}
