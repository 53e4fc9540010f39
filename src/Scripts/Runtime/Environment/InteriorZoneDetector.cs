/*
 * Tracks which interior zones contain this object and picks the closest one as primary. Two paths
 * fill the same active list. RefreshZones probes for zone triggers around this object when it is
 * enabled. Static callbacks, registered once at load, react to each InteriorZone being added or
 * removed: they find detectors within its radius and update those detectors' lists. Disabling
 * clears only the primary zone, and the list is rebuilt on the next enable.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class InteriorZoneDetector : ZoneDetectorBase
{
    /*  PROPERTIES    */
    
    /*  ATTRIBUTES    */
    
    private static readonly int m_mask = Layers.GetMask(Layers.Agent, Layers.AgentInside, Layers.Dynamic, Layers.DropCrate);

    /*  UNITY MESSAGE METHODS    */
    
    [UnityEngine.RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        // Runs once at load, so this single callback serves every detector through the static
        // handlers below.
        TrackingHandler<InteriorZone>.Subscribe(new Callback(), false);
    }
    
    private void OnEnable() { RefreshZones(); }
    private void OnDisable() { SetPrimaryZone(null); }
    
    /*  UNITY EDITOR METHODS    */
    
    [Validate("InteriorZoneDetector layer must be Agent, AgentInside or Dynamic")]
    private bool HasMaskLayer => (Layers.GetMask(gameObject.layer) & m_mask) != 0;
    [Validate("InteriorZoneDetector must have at least one collider (non-trigger)")]
    private bool HasCollider => GetComponents<UnityEngine.Collider>().Any(s => s.isTrigger == false);
    
    /*  METHODS    */

    public override void RefreshZones()
    {
        m_activeZones.Clear();

        // Probes a half-unit sphere at this object for colliders on the zone trigger layer, with
        // triggers included because zones are trigger volumes.
        using (var result = PhysicsSceneExtensions.OverlapSphere(transform.position, 0.5f, 16, Layers.GetMask(Layers.ZoneTrigger), QueryTriggerInteraction.Collide))
        {
            foreach (var collider in result)
            {
                // One zone can own several colliders, so the Contains check keeps each zone listed
                // only once; disabled zones are skipped.
                if (collider.TryGetComponent(out InteriorZone zone) && zone.isActiveAndEnabled && !m_activeZones.Contains(zone))
                    m_activeZones.Add(zone);
            }
        }
        
        // The primary becomes the closest listed zone, or null when the probe found none.
        UpdatePrimaryZone();
    }

    private static void OnZoneAdded(InteriorZone instance)
    {
        // Searches the zone's own physics scene within its radius, ignoring triggers so that only
        // the detectors' solid colliders on the m_mask layers match.
        using (var result = PhysicsSceneExtensions.OverlapSphere(instance.Physics, instance.transform.position, instance.Radius, 256, m_mask, QueryTriggerInteraction.Ignore))
        {
            foreach (var collider in result)
            {
                // The sphere is only a coarse filter; the Contains test below checks the
                // detector's actual position and skips zones it already lists.
                if (collider.TryGetComponent(out InteriorZoneDetector detector) && detector.isActiveAndEnabled)
                {
                    // Test, that actual position is in interior zone
                    if (!instance.Contains(detector.transform.position) ||
                        detector.m_activeZones.Contains(instance))
                        continue;

                    // Mark interior
                    detector.m_activeZones.Add(instance);

                    // Switches the primary only when the new zone is closer, so adding a zone
                    // never needs a full rescan of the detector's list.
                    if (detector.IsBetterZone(detector.PrimaryZone, instance))
                        detector.SetPrimaryZone(instance);
                }
            }
        }
    }

    private static void OnZoneRemoved(InteriorZone instance)
    {
        using (var result = PhysicsSceneExtensions.OverlapSphere(instance.Physics, instance.transform.position, instance.Radius, 256, m_mask, QueryTriggerInteraction.Ignore))
        {
            foreach (var collider in result)
            {
                // The primary is recomputed only when the removed zone was both listed and the
                // current primary; otherwise taking it off the list is enough.
                if (collider.TryGetComponent(out InteriorZoneDetector detector) && detector.isActiveAndEnabled)
                {
                    // Unmark interior
                    if (!detector.m_activeZones.Remove(instance) ||
                        detector.PrimaryZone != instance)
                        continue;
                        
                    // Update Primary zone, if removed
                    detector.UpdatePrimaryZone();
                }
            }
        }
    }

    /// <summary>
    /// With no current zone any zone wins; otherwise the closer centre wins and a tie keeps the
    /// current one. Example: detector at the origin, current at (3,0,0) gives 9, new at (0,2,0)
    /// gives 4, so the new zone wins.
    /// </summary>
    private bool IsBetterZone(Zone currentZone, Zone newZone)
    {
        // No other option
        if (currentZone == null)
            return true;
        
        var current = (transform.position - currentZone.transform.position).sqrMagnitude;
        var next = (transform.position - newZone.transform.position).sqrMagnitude;
        
        // Better zone = closer zone
        return next < current;
    }
    
    /*  NESTED TYPES   */
    
    private class Callback : ITrackingHandlerCallback<InteriorZone>
    {
        /// <summary>
        /// Forwards to the static handlers, which find the affected detectors themselves.
        /// </summary>
        public void OnAdded(InteriorZone instance) => OnZoneAdded(instance);
        public void OnRemoved(InteriorZone instance) => OnZoneRemoved(instance);
    }
}
