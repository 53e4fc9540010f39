using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class CollectionExtensions
{
    // The component (passing the filter) whose transform is the closest to the position; null when there is none.
    public static T ClosestTo<T>(this IEnumerable<T> items, Vector3 position, Func<T, bool> filter = null) where T : Component
    {
        T closest = null;
        float closestDistance = float.MaxValue;
        foreach (var item in items)
        {
            if (item == null || filter != null && !filter(item)) continue;
            float distance = (item.transform.position - position).sqrMagnitude;
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closest = item;
            }
        }
        return closest;
    }

    // Engine objects are not IEquatable, so the span's own IndexOf and Contains don't take them.
    public static int IndexOf<T>(this ReadOnlySpan<T> span, T item) where T : UnityEngine.Object
    {
        for (int i = 0; i < span.Length; i++)
            if (span[i] == item) return i;
        return -1;
    }

    public static bool Contains<T>(this ReadOnlySpan<T> span, T item) where T : UnityEngine.Object => span.IndexOf(item) >= 0;
}
