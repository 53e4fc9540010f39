/*
 * Indexes placed height maps in a static grid of 30-unit cells and answers height queries against
 * it. Add and Remove register an instance in every cell its rotated bounds overlap and bump a
 * shared version number. Callers keep their own cache of nearby instances together with the bounds
 * and version it was built for. CacheHeightMaps rebuilds that cache only when the version has
 * changed or the point has left those bounds. CalculateHeight then takes the highest height among
 * the cached maps covering the point.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeightMaps
{
    public const float CellSize = 30;

    /// <summary>
    /// Lists emptied by Remove are left in the dictionary.
    /// </summary>
    static Dictionary<Vector3I, List<HeightMapInstance>> m_cellLookup = new(64);
    static int m_version = 0;

    public static int Version => m_version;

    public static void Add(HeightMapInstance instance)
    {
        // This is the world-space box around the rotated bounds, so a rotated map can be listed in
        // cells it does not actually touch.
        var bounds = instance.Data.Bounds.Transform(Matrix4x4.TRS(instance.Position, instance.Rotation, Vector3.one));
        var min = GetCell(bounds.min);
        var max = GetCell(bounds.max);
        for (var x = min.x; x <= max.x; x++)
        {
            for (var y = min.y; y <= max.y; y++)
            {
                for (var z = min.z; z <= max.z; z++)
                {
                    var c = new Vector3I(x, y, z);
                    if (m_cellLookup.TryGetValue(c, out var list) == false)
                    {
                        list = new List<HeightMapInstance>(4);
                        m_cellLookup.Add(c, list);
                    }
                    list.Add(instance);
                }
            }
        }

        ++m_version;
    }

    /// <summary>
    /// Recomputes the cells the same way as Add, so the instance's data and placement must be
    /// unchanged since it was added.
    /// </summary>
    public static void Remove(HeightMapInstance instance)
    {
        var bounds = instance.Data.Bounds.Transform(Matrix4x4.TRS(instance.Position, instance.Rotation, Vector3.one));
        var min = GetCell(bounds.min);
        var max = GetCell(bounds.max);
        for (var x = min.x; x <= max.x; x++)
        {
            for (var y = min.y; y <= max.y; y++)
            {
                for (var z = min.z; z <= max.z; z++)
                {
                    var c = new Vector3I(x, y, z);
                    if (m_cellLookup.TryGetValue(c, out var list))
                    {
                        list.Remove(instance);
                    }
                }
            }
        }
        ++m_version;
    }

    public static void GetInstances(Vector3I min, Vector3I max, List<HeightMapInstance> results)
    {
        for (var x = min.x; x <= max.x; x++)
        {
            for (var y = min.y; y <= max.y; y++)
            {
                for (var z = min.z; z <= max.z; z++)
                {
                    var c = new Vector3I(x, y, z);
                    if (m_cellLookup.TryGetValue(c, out var list))
                    {
                        foreach (var inst in list)
                        {
                            // A map spanning several cells is listed in each of them; the Contains
                            // check adds it only once.
                            if (results.Contains(inst) == false)
                            {
                                results.Add(inst);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds a box maxDist cells wide centred on position and snaps it to cell boundaries. For
    /// example, position x 45 with maxDist 1 spans 30 to 60, giving min.x 1, max.x 2 and bounds
    /// from 30 to 60.
    /// </summary>
    public static Bounds GetCells(Vector3 position, int maxDist, out Vector3I min, out Vector3I max)
    {
        var bounds = new Bounds(position, Vector3.one * maxDist * CellSize);
        min = Vector3I.Round(bounds.min / CellSize);
        max = Vector3I.Round(bounds.max / CellSize);
        bounds.min = min * CellSize;
        bounds.max = max * CellSize;
        return bounds;
    }

    /// <summary>
    /// Uses floor rather than round, so -1 maps to cell -1 and 29 maps to cell 0.
    /// </summary>
    public static Vector3I GetCell(Vector3 position)
    {
        return Vector3I.Floor(position / CellSize);
    }

    public static float CalculateHeightUpdateCache(
        Vector3 worldPosition,
        int cacheCellDistance,
        ref Bounds bounds, 
        ref int version, 
        List<HeightMapInstance> cachedInstances)
	{
        CacheHeightMaps(worldPosition, cacheCellDistance, ref bounds, ref version, cachedInstances);
        return CalculateHeight(worldPosition, cachedInstances);
    }

    public static void CacheHeightMaps(
        Vector3 worldPosition,
        int cacheCellDistance,
        ref Bounds bounds,
        ref int version,
        List<HeightMapInstance> cachedInstances)
	{
		// version is the caller's copy. Any Add or Remove since the last fill, or leaving the
		// cached box, triggers a refill.
		if (m_version != version || bounds.Contains(worldPosition) == false)
		{
			cachedInstances.Clear();
			bounds = GetCells(worldPosition, cacheCellDistance, out var hmin, out var hmax);
			GetInstances(hmin, hmax, cachedInstances);
			version = m_version;
		}
	}

    public static float CalculateHeight(Vector3 worldPosition, List<HeightMapInstance> cachedInstances)
    {
        // Stays float.MinValue when no cached map contains the point; where maps overlap, the
        // highest height wins.
        var max = float.MinValue;
        foreach (var inst in cachedInstances)
        {
            if (inst.TryGetHeight(worldPosition, out var height))
            {
                max = Mathf.Max(max, height);
            }
        }
        return max;
    }
}
