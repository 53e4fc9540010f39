/*
 * Base for objects that react only to entering and leaving interior zones, derived from the
 * primary zone that ZoneDetector reports. OnPrimaryZoneChanged casts the new zone to InteriorZone
 * and, when that differs from the stored one, calls OnLeave for the old zone before OnEnter for
 * the new. The other zone callbacks are sealed and empty. The state is synced on enable and after
 * a persistence load, and it is cleared on disable and when the current zone stops being tracked.
 */
using UnityEngine;

/// <summary>
/// Base class for game objects that are sensitive to zone state
/// </summary>
public abstract class InteriorBehaviour : ZoneBehaviour, IPersistentBehaviourPostLoad, ITrackingHandlerCallback<Zone>
{
    #region Public Properties
    [Display]
    public bool IsInside => InteriorZone != null;
    [Display]
    public GameObject Interior => InteriorZone.GetGameObject();
    #endregion

    #region Private Fields
    private InteriorZone m_interiorZone;
    #endregion

    public InteriorZone InteriorZone => m_interiorZone;

    #region Main Methods
    protected override void OnEnable()
    {
        base.OnEnable();

        // Entering the current primary zone at once covers objects enabled while already inside.
        if (ZoneDetector.PrimaryZone != null)
            OnPrimaryZoneChanged(null, ZoneDetector.PrimaryZone);

        TrackingBehaviour<Zone>.Callbacks.Subscribe(this);
    }

    protected override void OnDisable()
    {
        TrackingBehaviour<Zone>.Callbacks.Unsubscribe(this);

        base.OnDisable();

        // OnLeave runs on disable so that subclasses undo whatever OnEnter set up.
        if (m_interiorZone != null)
        {
            OnLeave(m_interiorZone);
            m_interiorZone = null;
        }
    }

    public sealed override void OnPrimaryZoneChanged(Zone oldZone, Zone newZone)
    {
        // A primary zone that is not an InteriorZone is stored as null, meaning outside.
        var interiorZone = newZone.TryCast(out InteriorZone t) ? t : null;

        if (m_interiorZone == interiorZone)
            return;

        if (isActiveAndEnabled && !gameObject.activeInHierarchy)
            return;

        if (m_interiorZone != null)
            OnLeave(m_interiorZone);

        m_interiorZone = interiorZone;

        if (m_interiorZone != null)
            OnEnter(m_interiorZone);
    }

    public sealed override void OnZoneEnter(Zone zone)
    {
        
    }

    public sealed override void OnZoneLeave(Zone zone)
    {
        
    }

    public sealed override void OnActiveZonesChanged(ListReader<Zone> activeZones)
    {

    }

    protected virtual void OnLoad()
    {
        // Zones are refreshed first so that PrimaryZone reflects the loaded state.
        ZoneDetector.RefreshZones();

        if (ZoneDetector.PrimaryZone != null)
            OnPrimaryZoneChanged(null, ZoneDetector.PrimaryZone);
    }

    protected abstract void OnEnter(InteriorZone interiorZone);

    protected abstract void OnLeave(InteriorZone interiorZone);


    void IPersistentBehaviourPostLoad.PostLoad()
    {
        OnLoad();
    }

    void ITrackingHandlerCallback<Zone>.OnAdded(Zone instance)
    {
        
    }

    void ITrackingHandlerCallback<Zone>.OnRemoved(Zone instance)
    {
        // Leaving and clearing stops the stored reference from pointing at a zone no longer
        // tracked.
        if (m_interiorZone == instance)
        {
            OnLeave(m_interiorZone);
            m_interiorZone = null;
        }
    }
    #endregion
}
