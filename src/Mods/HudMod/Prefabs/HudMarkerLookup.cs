/*
 * Static registry of HUD markers kept as packed parallel arrays. m_positions holds each marker's
 * position in xyz and its squared visibility distance in w, m_markers holds the marker at the same
 * index, and m_lookup maps each marker to its index. Entries occupy indices 0 to m_count-1, and
 * removal swaps the last entry into the gap. Markers flagged dynamic have their slot rewritten
 * from marker.Position whenever IsVisible or GetMarkers runs; other markers keep the value set by
 * Add or UpdatePosition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rock.Collections;

public static class HudMarkerLookup
{
    public static event Action<IHudMarker> MarkerRemoved;

    private static Dictionary<IHudMarker, int> m_lookup = new Dictionary<IHudMarker, int>(512);
    /// <summary>
    /// The set stores indices, not markers, so Remove must move the flag along with a swapped
    /// entry.
    /// </summary>
    private static HashSet<int> m_dynamic = new HashSet<int>();
    private static Vector4[] m_positions = new Vector4[512];
    private static IHudMarker[] m_markers = new IHudMarker[512];
    private static int m_count;

    public static bool Add(IHudMarker marker, Vector3 position, float visibilityDistance)
    {
        int index;
        if (!m_lookup.TryGetValue(marker, out index))
        {
            index = m_count;
            m_count += 1;
            // Both arrays double together: adding the 513th marker at index 512 grows them from
            // 512 to 1024.
            if (m_positions.Length <= index)
            {
                Array.Resize(ref m_positions, m_positions.Length * 2);
                Array.Resize(ref m_markers, m_markers.Length * 2);
            }
            m_positions[index] = new Vector4(position.x, position.y, position.z, visibilityDistance * visibilityDistance);
            m_markers[index] = marker;
            m_lookup.Add(marker, index);
            if (marker.IsDynamic)
            {
                m_dynamic.Add(index);
            }
            return true;
        }
        // A duplicate Add returns false and leaves the stored position unchanged.
        return false;
    }

    public static bool Remove(IHudMarker marker)
    {
        int index;
        if (m_lookup.TryGetValue(marker, out index))
        {
            // The removed entry's flag is dropped first, so the last entry's flag can be moved
            // into this index below.
            m_dynamic.Remove(index);
            m_lookup.Remove(marker);
            // Example: removing index 2 with m_count 5 copies entry 4 into slot 2, repoints its
            // lookup, moves its dynamic flag and clears slot 4.
            if (index != m_count - 1)
            {
                var lastMarker = m_markers[m_count - 1];
                m_positions[index] = m_positions[m_count - 1];
                m_markers[index] = lastMarker;
                m_lookup[lastMarker] = index;
                if (m_dynamic.Remove(m_count - 1))
                {
                    m_dynamic.Add(index);
                }
            }
            m_markers[m_count - 1] = null;
            m_count -= 1;
            // The event is raised only after the arrays are consistent again.
            MarkerRemoved?.Invoke(marker);
            return true;
        }
        return false;
    }

    public static bool UpdatePosition(IHudMarker marker, Vector3 position, float visibilityDistance)
    {
        int index;
        if (m_lookup.TryGetValue(marker, out index))
        {
            m_positions[index] = new Vector4(position.x, position.y, position.z, visibilityDistance * visibilityDistance);
            return true;
        }
        return false;
    }

    public static bool UpdateDynamic(IHudMarker marker)
    {
        int index;
        if (m_lookup.TryGetValue(marker, out index))
        {
            if (marker.IsDynamic)
            {
                m_dynamic.Add(index);
            }
            else
            {
                m_dynamic.Remove(index);
            }
            return true;
        }
        return false;
    }

    public static bool IsVisible(Vector3 position, IHudMarker marker)
    {
        int index;
        if (m_lookup.TryGetValue(marker, out index))
        {
            ref Vector4 positionAndDistance = ref m_positions[index];
            if (m_dynamic.Contains(index))
            {
                positionAndDistance = marker.Position.ToVector4(positionAndDistance.w);
            }
            Vector3 vec = new Vector3(positionAndDistance.x - position.x, positionAndDistance.y - position.y, positionAndDistance.z - position.z);
            if (vec.sqrMagnitude < positionAndDistance.w)
            {
                return true;
            }
        }
        return false;
    }

    public static void GetMarkers(Vector3 position, List<IHudMarker> result)
    {
        // All dynamic slots are refreshed before the scan, so the distance test sees current
        // positions.
        foreach (var i in m_dynamic)
        {
            var marker = m_markers[i];
            ref Vector4 positionAndDistance = ref m_positions[i];
            positionAndDistance = marker.Position.ToVector4(positionAndDistance.w);
        }
        // Results are appended without clearing the list. The test is strict, so a marker exactly
        // at its visibility distance is left out.
        for (int i = 0; i < m_count; i++)
        {
            Vector4 positionAndDistance = m_positions[i];
            Vector3 vec = new Vector3(positionAndDistance.x - position.x, positionAndDistance.y - position.y, positionAndDistance.z - position.z);
            if (vec.sqrMagnitude < positionAndDistance.w)
            {
                result.Add(m_markers[i]);
            }
        }
    }
}
