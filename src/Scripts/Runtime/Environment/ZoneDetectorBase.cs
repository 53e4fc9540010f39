using System.Collections.Generic;
using Object = UnityEngine.Object;

using UnityEngine;

public abstract class ZoneDetectorBase : MonoBehaviour
{
    /*  PROPERTIES    */
    
    [Display]
    public Zone PrimaryZone => m_primaryZone;

    [Display]
    public ListReader<Zone> ActiveZones => m_activeZones;
    public ListReader<ZoneBehaviour> Listeners => m_listeners;
    
    /*  FIELDS    */
    
    protected Zone m_primaryZone;

    /*  ATTRIBUTES    */

    protected List<Zone> m_activeZones = new List<Zone>(4);
    protected List<ZoneBehaviour> m_listeners = new List<ZoneBehaviour>();

    protected static List<Zone> m_tmpZones = new List<Zone>();

    /*  METHODS    */
    
    public abstract void RefreshZones();
    
    public bool IsActive(Zone zone) => m_activeZones.Contains(zone);

    public void AddListener(ZoneBehaviour listener) => m_listeners.Add(listener);
    public void RemoveListener(ZoneBehaviour listener) => m_listeners.Remove(listener);

    protected void InvokeZonesChanged()
    {
        foreach (var listener in m_listeners)
            listener.OnActiveZonesChanged(m_activeZones);
    }

    protected void UpdatePrimaryZone()
    {
        // Not needed to test every zone, because active only contains active, and
        // only highest priority, so simply find the closest position. Zone volume cannot 
        // overlap each other, unless more specific zone (with more priority) is used.
        var primary = m_activeZones.ClosestTo(transform.position);
        
        SetPrimaryZone(primary);
    }

    protected void SetPrimaryZone(Zone primaryZone)
    {
        if (m_primaryZone != primaryZone)
        {
            var prev = m_primaryZone;
            m_primaryZone = primaryZone;

            foreach (var listener in m_listeners)
                listener.OnPrimaryZoneChanged(prev, m_primaryZone);
        }
    }
}
