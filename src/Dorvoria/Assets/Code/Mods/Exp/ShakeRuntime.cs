/*
 * Keeps the shake sources that are playing and sums their offsets at a listener's position,
 * dropping each source that is destroyed or finished.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shakes playing now; listeners sum them at their position.
/// </summary>
public static class ShakeRuntime
{
    private static readonly List<ShakeSource> m_sources = new List<ShakeSource>();

    public static void Add(ShakeSource source)
    {
        if (!m_sources.Contains(source))
            m_sources.Add(source);
    }

    public static void Remove(ShakeSource source) => m_sources.Remove(source);

    public static void CalculateAll(Vector3 position, out Vector3 positionOffset, out Vector3 rotationOffsetEuler)
    {
        positionOffset = default;
        rotationOffsetEuler = default;
        // Walks backwards so RemoveAt does not skip the next source; the outputs start at zero on
        // each call.
        for (int i = m_sources.Count - 1; i >= 0; i--)
        {
            if (m_sources[i] == null || !m_sources[i].Calculate(position, ref positionOffset, ref rotationOffsetEuler))
                m_sources.RemoveAt(i);
        }
    }
}
