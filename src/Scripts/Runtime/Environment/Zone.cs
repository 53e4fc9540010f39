/*
 * A zone is a sphere around its transform, optionally narrowed by precise colliders. Contains
 * tests the sphere first and then, if any are set, the enabled precise colliders. The static
 * queries walk every tracked instance and keep the closest containing zone, or collect all
 * containing zones. ComputePenetration measures overlap against the precise colliders, and an
 * editor button grows the radius to cover them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

using Object = UnityEngine.Object;

public class Zone : TrackingBehaviour<Zone>
{
    /*  PROPERTIES    */
    
    public LayerMask LayerMask => m_layerMask;
    public int Priority => m_priority;
    public float Radius => m_radius;
    public Collider[] PreciseArea => m_preciseArea;
    
    /*  ATTRIBUTES    */
    
    private static readonly LayerMask[] m_validZones = new[]
    {
        // Interior
        (LayerMask)Layers.GetMask(Layers.InteriorZone),

        // Below Train
        (LayerMask)Layers.GetMask(Layers.MainZone, Layers.ExteriorZone),

        // Terrain
        (LayerMask)Layers.GetMask(Layers.UndergroundZone, Layers.ExteriorZone, Layers.ZoneA),
        (LayerMask)Layers.GetMask(Layers.UndergroundZone, Layers.ExteriorZone, Layers.ZoneB),
        (LayerMask)Layers.GetMask(Layers.UndergroundZone, Layers.ExteriorZone, Layers.ZoneC),
        (LayerMask)Layers.GetMask(Layers.UndergroundZone, Layers.ExteriorZone, Layers.ZoneD),
    };
    
    [Tooltip("Layer mask of the zone, objects in these layers will be visible when in the zone.")]
    [SerializeField] private LayerMask m_layerMask = 0;

    [Tooltip("Zone priority, when object is physically in multiple zones, only zones with highest priority are active.")] 
    [SerializeField] private int m_priority = 0;

    [Tooltip("Zone radius")]
    [SerializeField] private float m_radius = 10.0f;

    /// <summary>
    /// With an empty array, Contains treats the whole sphere as the zone, and ComputePenetration
    /// always returns false.
    /// </summary>
    [Tooltip("When not empty, more closesly specifies area of the zone")]
    [SerializeField] private Collider[] m_preciseArea = EmptyArray<Collider>.Value;
    
    /*  UNITY MESSAGE METHODS    */
    
    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(1f, 0f, 1f, 0.5f);
        Gizmos.DrawSphere(transform.position, m_radius);
    }

    /*  METHODS    */

    [Validate("Zone layer mask must be: ZoneX, UndergroundZone, ExteriorZone. Or MainZone, ExteriorZone. Or InteriorZone.")]
    private bool IsLayerMaskValid => ArrayHelper.Contains(m_validZones, LayerMask);

    /// <summary>
    /// Returns the containing zone whose centre is nearest, or null when no zone contains the
    /// point. The cheap distance check runs before Contains, so zones farther away than the best
    /// found so far are never tested precisely.
    /// </summary>
    public static Zone GetPrimaryZone(Vector3 worldPosition)
    {
        Zone primary = default;
        var primarySqrt = float.MaxValue;

        foreach (var other in Instances)
        {
            // Test distance
            var sqrt = (worldPosition - other.transform.position).sqrMagnitude;
            // Using >= means that of two zones at the same distance, the one met first in
            // Instances wins.
            if (sqrt >= primarySqrt)
                continue;

            // Test local
            if (!other.Contains(worldPosition))
                continue;

            // Mark primary
            primary = other;
            primarySqrt = sqrt;
        }

        return primary;
    }
    
    /// <summary>
    /// Works like GetPrimaryZone, but a zone only counts if its layer mask shares at least one bit
    /// with zoneMask.
    /// </summary>
    public static Zone GetZone(Vector3 worldPosition, LayerMask zoneMask)
    {
        Zone primary = default;
        var primarySqrt = float.MaxValue;

        foreach (var other in Instances)
        {
            // Test distance
            var sqrt = (worldPosition - other.transform.position).sqrMagnitude;
            if (sqrt >= primarySqrt)
                continue;

            // Masked correctly
            if ((other.LayerMask & zoneMask) == 0)
                continue;
            
            // Test local
            if (!other.Contains(worldPosition))
                continue;

            // Mark primary
            primary = other;
            primarySqrt = sqrt;
        }

        return primary;
    }

    /// <summary>
    /// Appends to resultList without clearing it, so the caller must clear it first or it will hold
    /// duplicates from earlier calls.
    /// </summary>
    public static void GetActiveZones(Vector3 position, List<Zone> resultList)
    {
        foreach (var other in Instances)
        {
            // Test local
            if (!other.Contains(position))
                continue;

            // Mark active
            resultList.Add(other);
        }
    }

    public bool Contains(Vector3 worldPosition)
    {
        if (!IsInsideBoundingVolume(worldPosition))
            return false;

        var preciseArea = PreciseArea;
        if (preciseArea.Length == 0)
            return true;

        foreach (var collider in preciseArea)
        {
            // Disabled colliders are skipped. If every collider is disabled, the point is outside
            // even though it lies within the radius.
            if (collider.enabled && collider.Contains(worldPosition, 0.01f))
                return true;
        }

        return false;
    }
    
    public bool IsInsideBoundingVolume(Vector3 worldPosition)
    {
        // Compares squared lengths so no square root is needed. With radius 10, a point 10 units
        // away gives 100 <= 100 and counts as inside.
        return (transform.position - worldPosition).sqrMagnitude <= m_radius * m_radius;
    }

    public bool ComputePenetration(Collider collider, Vector3 position, Quaternion rotation, out Vector3 direction, out float penetration)
    {
        // The float.MinValue start means any overlap that succeeds replaces it, and the return
        // value stays false if nothing overlaps.
        penetration = float.MinValue;
        direction = default;

        foreach (var other in PreciseArea)
        {
            // A collider is skipped when it does not overlap or is no deeper than the current
            // best, so the deepest overlap's direction is kept.
            if (Physics.ComputePenetration(collider, position, rotation, other, other.transform.position, other.transform.rotation, out var dir, out var dist) == false || 
                dist <= penetration)
                continue;

            direction = dir;
            penetration = dist;
        }
        
        return penetration > float.MinValue;
    }

    [Button]
    private void Editor_ExpandRadius()
    {
        foreach (var other in m_preciseArea)
        {
            var bounds = other.bounds;

            for (int x = 0; x < 2; x++)
            {
                for (int y = 0; y < 2; y++)
                {
                    for (int z = 0; z < 2; z++)
                    {
                        // Takes each of the 8 corners of the collider's bounding box and snaps it
                        // to the collider's closest point. The radius is raised to that point's
                        // distance plus 0.5 and never lowered. With radius 10 and a point 12 away,
                        // the radius becomes 12.5.
                        var vertex = other.ClosestPoint(bounds.min + Vector3.Scale(bounds.size, new Vector3(x, y, z)));
                        m_radius = Math.Max(m_radius, (vertex - transform.position).magnitude + 0.5f);
                    }
                }
            }
        }
    }
    
    /*  UNITY EDITOR METHODS    */
    
    [DisplayPlay(Name = "Total count", Tooltip = "Total number of active zones")]
    private int Editor_Count => Instances.Count;
    [Display]
    private string Editor_LayerMask => m_layerMask.GetNames();
}
