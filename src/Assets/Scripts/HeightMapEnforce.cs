/*
 * Keeps its object from sinking below the highest height map at its position plus m_offset. It
 * keeps a per-object cache of nearby height maps between calls.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeightMapEnforce : TrackingBehaviour<HeightMapEnforce>
{
    [SerializeField] private int m_cacheCellDistance = 1;
    [SerializeField] private float m_offset = 0.2f;
    [SerializeField] private InteriorBehaviour m_interiorBehaviour;

    Bounds m_bounds;
    int m_version;
    List<HeightMapInstance> m_cache = new(4);

    public void UpdatePosition()
    {
        if (m_interiorBehaviour != null && m_interiorBehaviour.IsInside) return;
        var pos = transform.position;
        // Where no map covers the point, this is float.MinValue plus the offset, so the object
        // stays where it is. The object is only ever raised, never lowered.
        var y = HeightMaps.CalculateHeightUpdateCache(pos, m_cacheCellDistance, ref m_bounds, ref m_version, m_cache) + m_offset;
        if (y > pos.y)
        {
            pos.y = y;
            transform.position = pos;
        }
    }
}
