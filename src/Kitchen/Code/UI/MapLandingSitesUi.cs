/*
 * Keeps a list of tracked landing sites and one map marker per site. Tracking callbacks add or
 * remove entries and set a rebuild flag. On the next Update, every marker is cleared and recreated
 * from the list, and then each frame every marker refreshes its own visibility.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapLandingSitesUi : MonoBehaviour, ITrackingHandlerCallback<LandingSite>
{
    [SerializeField]
    private ItemCollection<LandingSite, MapLandingSiteMarkerUi> m_landingSiteMarkers;

    private List<LandingSiteInfo> m_sites = new List<LandingSiteInfo>(64);
    private bool m_updateUi;

    private void OnEnable()
    {
        m_sites.Clear();
        // The list is cleared before subscribing so that entries reported by the subscription are
        // the only ones kept.
        TrackingHandler<LandingSite>.Subscribe(this, true);
    }

    private void OnDisable()
    {
        TrackingHandler<LandingSite>.Unsubscribe(this, false);
        // Setting the flag makes the first Update after re-enabling rebuild the markers from the
        // fresh list, even when no sites are added.
        m_updateUi = true;
        m_sites.Clear();
    }

    private void Update()
    {
        if (m_updateUi)
        {
            using (var token = m_landingSiteMarkers.Clear())
            {
                for (int i = 0; i < m_sites.Count; i++)
                {
                    LandingSiteInfo site = m_sites[i];
                    site.UiObject = m_landingSiteMarkers.Add(site.Site);
                    // LandingSiteInfo is a struct, so the changed copy must be written back, or
                    // the list would keep a null UiObject.
                    m_sites[i] = site;
                }
            }

            m_updateUi = false;
        }

        foreach (LandingSiteInfo site in m_sites)
        {
            // This relies on the rebuild above having run after any add, since new entries start
            // with a null UiObject.
            site.UiObject.UpdateVisibilityAndData();
        }
    }

    void ITrackingHandlerCallback<LandingSite>.OnAdded(LandingSite site)
    {
        m_updateUi = true;
        m_sites.Add(new LandingSiteInfo
        {
            Site = site,
            UiObject = null,
        });
    }

    void ITrackingHandlerCallback<LandingSite>.OnRemoved(LandingSite site)
    {
        m_updateUi = true;

        for (int i = 0; i < m_sites.Count; i++)
        {
            if (m_sites[i].Site == site)
            {
                m_sites.RemoveAtFast(i);
                break;
            }
        }
    }

    private struct LandingSiteInfo
    {
        public LandingSite Site;
        public MapLandingSiteMarkerUi UiObject;
    }
}
