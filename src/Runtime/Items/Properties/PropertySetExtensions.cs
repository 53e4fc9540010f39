using UnityEngine;

public static class PropertySetExtensions
{
    /// <summary>Adds the stats of the object's components (those of a prefab, e.g. a projectile's damage).</summary>
    public static void LoadFrom(this PropertySet set, GameObject obj)
    {
        foreach (var provider in obj.GetComponentsInChildren<IStatsProvider>(true))
            provider.GetStats(set);
    }
}
