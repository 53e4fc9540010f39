/*
 * Searches for components under the root objects of one scene. An invalid scene gives no roots, so
 * Find yields null and FindAll an empty array.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

// Lookups within one scene.
public static class SceneExtensions
{
    public static GameObject[] GetRoots(this Scene scene) => scene.IsValid() ? scene.GetRootGameObjects() : new GameObject[0];

    /// <summary>
    /// Returns the first match, checking each root and then its descendants before moving on to the
    /// next root.
    /// </summary>
    public static T Find<T>(this Scene scene, bool includeInactive) where T : Component
    {
        foreach (var root in scene.GetRoots())
        {
            var component = root.GetComponentInChildren<T>(includeInactive);
            if (component != null)
                return component;
        }
        return null;
    }

    public static T[] FindAll<T>(this Scene scene, bool includeInactive) where T : Component
    {
        var result = new List<T>();
        foreach (var root in scene.GetRoots())
            result.AddRange(root.GetComponentsInChildren<T>(includeInactive));
        return result.ToArray();
    }
}
