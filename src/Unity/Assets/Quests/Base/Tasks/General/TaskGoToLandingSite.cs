/*
 * Guides the player to a landing site chosen from the given list, as one quest task step. Each
 * update checks that the player is on a surface, running the go-to-surface task if not. It then
 * picks a site and shows an approach marker until the player is within m_distance of it, then
 * reports completion.
 */
using System.Collections.Generic;
using UnityEngine;

public class TaskGoToLandingSite : TaskScriptList<LandingSite>
{
    [SerializeField, NotNull]
    TaskPreconditions m_preconditions;
    
    [SerializeField, NotNull] 
    TaskGoSurface m_goToSurface;

    [SerializeField, NotNull] 
    TaskDescription m_approachDescription;

    [SerializeField, Tooltip("Whether to use the nearest landing site from the list (otherwise, sites are taken in order from the list)")]
    bool m_useNearest = true;

    [SerializeField, Tooltip("Whether to use only free landing sites")]
    bool m_onlyFree = true;

    [SerializeField, Tooltip("Distance to reach from target landing site")]
    float m_distance = 15f;

    public LandingSite LastLandingSite { get; private set; }

    protected override bool OnUpdateProgress(in List<LandingSite> sites)
    {
        if (!m_preconditions.UpdateProgress(Precondition.PlayerOnSurface))
        {
            // Only the surface task runs here, so this step stays incomplete.
            m_goToSurface.UpdateProgress();
            return false;
        }

        // Recomputed on every update, so the target can change.
        LastLandingSite = GetTargetLandingSite(QuestPlayerBinding.Players.First.transform.position, sites);

        if (LastLandingSite == null)
            return false;

        var markerData = m_approachDescription.GetMarkerStatic(LastLandingSite.gameObject);
        
        // Squared distances are compared, so the default 15 gives a threshold of 225.
        if ((QuestBehaviour.Player.transform.position - markerData.Position).sqrMagnitude > m_distance * m_distance)
        {
            Actions.Add(m_approachDescription, marker: markerData);
            return false;
        }

        return true;
    }

    LandingSite GetTargetLandingSite(Vector3 pos, List<LandingSite> sites)
    {
        LandingSite target = null;
        float closestDist = float.PositiveInfinity;

        // Ties keep the earlier site. Yields null if no site qualifies.
        foreach (var landingSite in sites)
        {
            if (m_onlyFree && landingSite.Train != null)
                continue;

            if (!m_useNearest)
                return landingSite;
            
            float dist = (pos - landingSite.transform.position).sqrMagnitude;

            if (dist < closestDist)
            {
                closestDist = dist;
                target = landingSite;
            }
        }

        return target;
    }
}
