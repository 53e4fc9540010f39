/*
 * A scoring metric for choosing the closest landing site, wagon train, trash part or explore
 * location. The score is planar distance from a reference XZ point plus penalties in multiples of
 * TravelPenalty, judged against an optional train. Items without a site score float.MaxValue.
 * Sites are measured from their travel position, while trash parts and explore locations use their
 * own position but their site's penalties.
 */
using UnityEngine;
using System;

public struct LandingSiteDistance : ClosestHelperExtensions.IMetric<LandingSite>, ClosestHelperExtensions.IMetric<TrainWagons>,
                                    ClosestHelperExtensions.IMetric<DrillshipTrashPart>, ClosestHelperExtensions.IMetric<ExploreLocation>
{
    public Vector2 ReferencePosition;

    public Train Train;

    public float TravelPenalty;

    public LandingSiteDistance(Vector3 referencePosition, Train train, float travelPenalty)
    {
        ReferencePosition = new Vector2(referencePosition.x, referencePosition.z);
        Train = train;
        TravelPenalty = travelPenalty;
    }

    float ClosestHelperExtensions.IMetric<LandingSite>.Eval(LandingSite site)
    {
        return EvalOnlySite(site);
    }

    float ClosestHelperExtensions.IMetric<TrainWagons>.Eval(TrainWagons trainWagons)
    {
        // The wagons are scored by the site where their train currently is.
        return EvalOnlySite(trainWagons.Train.Location);
    }

    float ClosestHelperExtensions.IMetric<DrillshipTrashPart>.Eval(DrillshipTrashPart trash)
    {
        return EvalObjectAtSite(trash, trash.LandingSite);
    }

    float ClosestHelperExtensions.IMetric<ExploreLocation>.Eval(ExploreLocation location)
    {
        return EvalObjectAtSite(location.ExploreTask, location.ClosestLandingSite);
    }

    private float EvalOnlySite(LandingSite site)
    {
        if (site == null)
        {
            return float.MaxValue;
        }

        return EvalInternal(site.TravelPosition, site);
    }

    private float EvalObjectAtSite<TComponent>(TComponent component, LandingSite site) where TComponent : MonoBehaviour
    {
        if (site == null)
        {
            return float.MaxValue;
        }

        var pos = component.transform.position;

        Vector2 point = new Vector2(pos.x, pos.z);

        return EvalInternal(point, site);
    }

        /// <summary>
        /// Example: distance 30, TravelPenalty 10, train level 1 and site level 3 add 20. An
        /// underground train adds 10 more, for 60. On the surface at a different cell node it adds
        /// 20 instead, for 70. The underground and node penalties never apply together. With no
        /// train only the distance counts.
        /// </summary>
        private float EvalInternal(Vector2 travelPosition, LandingSite site)
    {
        float dist = (travelPosition - ReferencePosition).magnitude;
        dist += TravelPenalty * LevelDifference(site.IslandLevel);

        if (IsUnderground())
        {
            dist += TravelPenalty;
        }
        else
        {
            if (DifferentCellNode(site))
            {
                dist += 2f * TravelPenalty;
            }
        }

        return dist;
    }

    private int LevelDifference(int siteLevel)
    {
        if (Train == null)
        {
            return 0;
        }

        return Math.Abs(Train.TravelLevel - siteLevel);
    }

    private bool IsUnderground()
    {
        if (Train == null)
        {
            return false;
        }

        return Train.State == TrainState.Travel
            || Train.State == TrainState.Pack
            || Train.State == TrainState.Underground;
    }

    /// <summary>
    /// False when there is no train or the train has no location, so no node penalty applies.
    /// </summary>
    private bool DifferentCellNode(LandingSite site)
    {
        if (Train == null || Train.Location == null)
        {
            return false;
        }

        return Train.Location.Node != site.Node;
    }
}
