/*
 * Records which landing sites have been occupied and since when, in one static list shared by all
 * callers, so the static queries need no instance. The component's Awake clears the list, and so
 * does a change into the eruption state. Saving stores each entry as a site reference plus start
 * time, and is skipped while the list is empty. A site counts as occupied only while the caller's
 * maximum time since a recorded start has not run out.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class LandingSiteOccupancy : MonoBehaviour, IPersistentBehaviour<DataLandingSiteOccupancy>, IPersistentSaveCondition
{
    [Serializable]
    public struct OccupiedLandingSite
    {
        public LandingSite OccupiedSite;
        public GameTime OccupationStartTime;

        public OccupiedLandingSite(LandingSite site, GameTime time)
        {
            OccupiedSite = site;
            OccupationStartTime = time;
        }
    }

    [DisplayPlay]
    IDictionary<string, float> OccupiedLandingSites => m_occupidedLandingSites.ToDictionary(s => s.OccupiedSite.name, s => s.OccupationStartTime.Value);

    private Action<Island> m_islandStateChanged;

    private static ArrayList<OccupiedLandingSite> m_occupidedLandingSites = new ArrayList<OccupiedLandingSite>(8);

    private void Awake()
    {
        m_islandStateChanged = OnIslandStateChanged;

        m_occupidedLandingSites.Clear();
    }

    private void OnEnable()
    {
        Island.StateChanged += m_islandStateChanged;
    }

    private void OnDisable()
    {
        Island.StateChanged -= m_islandStateChanged;
    }

    /// <summary>
    /// Example: a start time of 100 with maxOccupationTime 30 means occupied while Now &lt; 130. If
    /// the same site has several entries, any one that still qualifies is enough.
    /// </summary>
    public static bool IsSiteOccupied(LandingSite site, float maxOccupationTime)
    {
        foreach (var occupiedLandingSite in m_occupidedLandingSites)
        {
            if (occupiedLandingSite.OccupiedSite == site && GameTime.Now.Value < occupiedLandingSite.OccupationStartTime.Value + maxOccupationTime)
            {
                return true;
            }
        }

        return false;
    }

    public static void AddOccupiedSite(LandingSite site)
    {
        AddOccupiedSite(site, GameTime.Now);
    }

    /// <summary>
    /// Nothing is de-duplicated, so repeated calls for one site add separate entries.
    /// </summary>
    public static void AddOccupiedSite(LandingSite site, GameTime time)
    {
        m_occupidedLandingSites.Add(new OccupiedLandingSite(site, time));
    }

    public void OnIslandStateChanged(Island island)
    {
        if (island.State == island.EruptionState)
        {
            m_occupidedLandingSites.Clear();
        }
    }

    bool IPersistentSaveCondition.ShouldSave()
    {
        return m_occupidedLandingSites.Count > 0;
    }

    void IPersistentBehaviourBase<DataLandingSiteOccupancy>.Save(DataLandingSiteOccupancy data)
    {
        // The array is sized to the current count and filled in list order.
        data.OccupancyData = new DataLandingSiteOccupancy.Element[m_occupidedLandingSites.Count];

        int index = 0;
        foreach (OccupiedLandingSite occupiedSite in m_occupidedLandingSites)
        {
            data.OccupancyData[index] = new DataLandingSiteOccupancy.Element(occupiedSite.OccupiedSite.SaveReference(), occupiedSite.OccupationStartTime);
            index++;
        }
    }

    void IPersistentBehaviour<DataLandingSiteOccupancy>.Load(DataLandingSiteOccupancy data)
    {
        // Cleared first so loaded entries replace anything added earlier instead of being appended
        // to it.
        m_occupidedLandingSites.Clear();

        foreach (var elem in data.OccupancyData)
        {
            var site = elem.Site.LoadReference<LandingSite>();
            AddOccupiedSite(site, elem.Time);
        }
    }
}
