/*
 * Item definition for tracks, holding surface and underground movement speeds, which GetStats
 * reports as two stats after the base item stats.
 */
using UnityEngine;

[CreateAssetMenu(menuName =  "Items/Train Tracks")]
public class TrainTracksItemDefinition : ItemDefinition
{
    public float                SurfaceMovementSpeed    = 15;
    public float                UndergroundMovementSpeed= 100;

    public override void GetStats(PropertySet result)
    {
        base.GetStats(result);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.TracksSurfaceSpeed, SurfaceMovementSpeed);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.TracksUndergroundSpeed, UndergroundMovementSpeed);
    }
}
