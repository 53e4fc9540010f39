/*
 * Each frame, asks Zone for the zones at this object's position and keeps only the enabled ones
 * that share the highest priority. It leaves outdated zones before entering new ones and notifies
 * listeners of each enter, leave, list change and primary change. Subclasses can refuse an enter
 * or a leave through two virtual checks. Disabling leaves every zone that these checks allow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ZoneDetector : ZoneDetectorBase
{
    /*  UNITY MESSAGE METHODS    */
    
    private void OnEnable() { RefreshZones(); }
    /// <summary>
    /// With an empty list no zone passes IsZoneActive, so every zone is left unless CanLeaveZone
    /// refuses.
    /// </summary>
    private void OnDisable() { UpdateZones(ListReader<Zone>.Empty); UpdatePrimaryZone(); }
    private void Update() { RefreshZones(); }

    /*  METHODS    */
   
    public override void RefreshZones()
    {
        // First collider (zone) has the highest priority, while zone priority
        // breaks the tie.
        // First position always leave first zone. If the object is in B first, and goes
        // into A, the object will leave A, then B and then enter A.

        using var _ = m_tmpZones.Temporary();
        
        // Fills the shared static buffer, which is used only within this call.
        Zone.GetActiveZones(transform.position, m_tmpZones);
        UpdateZones(m_tmpZones);
        UpdatePrimaryZone();
    }

    private bool IsZoneActive(Zone zone, int currentPriority, ListReader<Zone> newZones)
    {
        return zone != null && 
               zone.isActiveAndEnabled && 
               zone.Priority == currentPriority && 
               newZones.Contains(zone);
    }

    private void UpdateZones(ListReader<Zone> newZones)
    {
        var hasChange = false;
        // Example: enabled zones with priorities 1, 3 and 3 give 3, so the priority 1 zone is
        // neither kept nor entered.
        var maxPriority = int.MinValue;
        foreach (var zone in newZones)
        {
            if (zone.isActiveAndEnabled)
                maxPriority = Math.Max(maxPriority, zone.Priority);
        }
        
        // DeactivateZone
        foreach (var zone in m_activeZones.ReverseReader())
        {
            // A zone stays only if it is still reported and at the top priority; a refused leave
            // keeps it listed.
            if (IsZoneActive(zone, maxPriority, newZones) == false && LeaveZone(zone))
                hasChange = true;
        }

        // ActivateZone
        foreach (var zone in newZones)
        {
            if (zone.isActiveAndEnabled && zone.Priority == maxPriority && EnterZone(zone))
                hasChange = true;
        }

        if (hasChange)
            InvokeZonesChanged();
    }

    protected virtual bool CanEnterZone(Zone zone) 
    {
        return true;
    }
    
    protected virtual bool CanLeaveZone(Zone zone)
    {
        return true;
    }

    private bool EnterZone(Zone zone)
    {
        // Zones that are already active are skipped, so they send no repeat enter calls.
        if (m_activeZones.Contains(zone) || !CanEnterZone(zone))
            return false;
            
        m_activeZones.Add(zone);

        foreach (var listener in m_listeners)
            listener.OnZoneEnter(zone);

        return true;
    }
    
    private bool LeaveZone(Zone zone)
    {
        // A refused leave returns before removal, so the zone stays active and no leave call is
        // sent.
        if (!CanLeaveZone(zone) || !m_activeZones.Remove(zone))
            return false;

        foreach (var listener in m_listeners)
            listener.OnZoneLeave(zone);

        return true;
    }
}
