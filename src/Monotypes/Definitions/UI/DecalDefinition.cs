using UnityEngine;
/// <summary>
/// Definition for decals
/// </summary>
public class DecalResource : ResourceDefinition
{
    /// <summary>
    /// Decal category
    /// </summary>
    [NotNull]
    public DecalCategory Category;

    /// <summary>
    /// Decal sort order
    /// </summary>
    public int SortOrder;
}
