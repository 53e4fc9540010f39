/*
 * Tracks boarding drone landing spots through TrackingBehaviour's Instances and answers spatial
 * queries over them on the XZ plane, always filtered to one island level. TryGetRandom shuffles
 * the spots in range and returns the first whose capsule above the spot is free of physical
 * objects. The FindClosest overloads return the nearest spot, one of them limited to a range
 * around the train.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoardingDroneLocation : TrackingBehaviour<BoardingDroneLocation>
{
    /// <summary>
    /// Shared scratch list for TryGetRandom, so the static query does not allocate a list per call;
    /// it is used only inside a Temporary block.
    /// </summary>
    private static List<BoardingDroneLocation> m_tmpList = new List<BoardingDroneLocation>(32);

    public int IslandLevel;

    public Vector2 TravelPosition => transform.position.GetXZ();

    public static bool TryGetRandom(Vector2 worldPosition, int islandLevel, float range, float capsuleHeight,
        float capsuleRadius, float capsuleOffset,
        out BoardingDroneLocation result)
    {
        using (m_tmpList.Temporary())
        {
            GetInRange(worldPosition, islandLevel, range, m_tmpList);
            m_tmpList.Shuffle();

            foreach (var site in m_tmpList)
            {
                if (IsLocationAvailable(site, capsuleHeight, capsuleRadius, capsuleOffset))
                {
                    result = site;
                    return true;
                }
            }
        }

        result = null;
        return false;
    }

    private static bool IsLocationAvailable(BoardingDroneLocation location, float capsuleHeight, float capsuleRadius, float capsuleOffset)
    {
        // The capsule starts capsuleOffset plus one radius above the spot, so its bottom sits
        // exactly at the offset. For example, offset 0.1, radius 0.5 and height 2 give end centres
        // at 0.6 and 2.6 above the spot. Triggers are ignored.
        var p0 = location.transform.position + Vector3.up * (capsuleOffset + capsuleRadius);
        var p1 = p0 + Vector3.up * capsuleHeight;
        return !Physics.CheckCapsule(p0, p1, capsuleRadius, Layers.MaskPhysicalObject, QueryTriggerInteraction.Ignore);
    }

    public static void GetInRange(Vector2 worldPosition, int islandLevel, float range, List<BoardingDroneLocation> results)
    {
        float sqrRange = range * range;

        foreach (var location in Instances)
        {
            if (location.IslandLevel == islandLevel)
            {
                if ((location.TravelPosition - worldPosition).sqrMagnitude < sqrRange)
                {
                    results.Add(location);
                }
            }
        }
    }

    /// <summary>
    /// Range is measured from the train, but the winner is the spot nearest the caller among those
    /// in range; returns null if none qualifies.
    /// </summary>
    public static BoardingDroneLocation FindClosest(Vector2 trainPosition, int islandLevel, float range, Vector2 callerPosition)
    {
        float sqrRange = range * range;
        float sqrDistClosest = float.MaxValue;

        BoardingDroneLocation closest = null;

        foreach (var location in Instances)
        {
            if (location.IslandLevel == islandLevel)
            {
                var pos = location.TravelPosition;
                float sqrDistCaller = (pos - callerPosition).sqrMagnitude;

                if ((pos - trainPosition).sqrMagnitude < sqrRange && sqrDistCaller < sqrDistClosest)
                {
                    sqrDistClosest = sqrDistCaller;
                    closest = location;
                }
            }
        }

        return closest;
    }

    public static BoardingDroneLocation FindClosest(Vector2 worldPosition, int islandLevel)
    {
        float sqrDistClosest = float.MaxValue;
        BoardingDroneLocation closest = null;

        foreach (var location in Instances)
        {
            if (location.IslandLevel == islandLevel)
            {
                float sqrDist = (location.TravelPosition - worldPosition).sqrMagnitude;

                if (sqrDist < sqrDistClosest)
                {
                    sqrDistClosest = sqrDist;
                    closest = location;
                }
            }
        }

        return closest;
    }
}
