/*
 * Picks the closest ExploreLocation, optionally filtered by key, with distances weighted through
 * LandingSiteDistance and m_travelPenalty. When the player is on another island level or inside
 * the drillship, it first runs the travel task toward the location's closest landing site. Only
 * after that travel finishes does the location's own explore task run. With no candidate it shows
 * a no-target hint.
 */
using System;
using UnityEngine;

public class TaskExploreNearest : TaskScript<TaskExploreNearest.Arguments>
{
    [NotNull, SerializeField]
    TaskDescription m_noTarget;

    [NotNull, SerializeField]
    TaskTravelToCellNode m_travelToCellNode;

    [SerializeField, Tooltip("Distance penalty (in meters) for locations underground or on other levels.")]
    float m_travelPenalty = 500;

    protected override bool OnUpdateProgress(in Arguments args)
    {
        return OnUpdateProgress(args.LocationKey);
    }

    /// <summary>
    /// Takes the key directly, so derived classes can call it without building Arguments.
    /// </summary>
    protected bool OnUpdateProgress(string locationKey)
    {
        var penalty = new LandingSiteDistance(QuestBehaviour.Player.transform.position,
            QuestPlayerBinding.Current.Train, m_travelPenalty);
        
        var helper = new ClosestHelper<ExploreLocation>(QuestBehaviour.Player.transform.position);

        foreach (var instance in TrackingHandler<ExploreLocation>.Instances)
        {
            // A null or empty key matches every location.
            if(string.IsNullOrEmpty(locationKey) || instance.Key == locationKey)
                helper.Include(instance, penalty);
        }

        if (helper.Result == null)
        {
            Actions.Add(m_noTarget);
            return false;
        }

        //Travel
        bool travelFinished = true;
        int currentLevel = Island.Current.Levels.GetIslandLevel(QuestPlayerBinding.Current.ZoneDetector.PrimaryZone);
        int siteLevel = helper.Result.ClosestLandingSite.IslandLevel;
        
        // On the site's level and outside the drillship, travel counts as done and exploring
        // starts right away.
        if (currentLevel != siteLevel || QuestPlayerBinding.Current.IsInsideDrillship)
            travelFinished = m_travelToCellNode.UpdateProgress(helper.Result.ClosestLandingSite);

        //Explore
        return travelFinished && helper.Result.ExploreTask.UpdateProgress();
    }

    [Serializable] 
    public struct Arguments
    {
        [Tooltip("Location key, when null no filtering is applied")]
        public string LocationKey;
    }
}
