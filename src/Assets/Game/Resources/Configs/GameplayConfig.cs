/*
 * Tuning values for how far objects are synced to clients, how far map ore markers show, the agent
 * cap, and periscope placement.
 */
using UnityEngine;

public class GameplayConfig : ScriptableObject
{
    [Tooltip("Distance at which are underground deposits synced to clients")]
    public float UndergroundDepositSyncDistance = 220F;

    [Tooltip("Distance at which are exterior drillship modules synced to clients")]
    public float DrillshipExterierSyncDistance = 300F;

    [Tooltip("Distance at which is the interior of the drillship synced to clients")]
    public float DrillshipInteriorSyncDistance = 100F;

    /// <summary>
    /// A hysteresis band uses different thresholds for entering and leaving range. This is that
    /// band's width, in the same units as the distances above.
    /// </summary>
    [Tooltip("Size of hysteresis when checking multiplayer visibility distance")]
    public float SyncHysteresisDistance = 40F;

    [Tooltip("Distance at which the ore markers are visible (and hence synced to clients) on the map")]
    public float MapOreMarkerVisibilityDistance = 200F;

    [Tooltip("Maximum agent count in game, prevents spawning agents when there's too many of them")]
    public int MaxAgentCount = 400;
    /// <summary>
    /// Starts from PeriscopePlacementData.Default, so a new asset gets those values.
    /// </summary>
    public PeriscopePlacementData PeriscopeSettings = PeriscopePlacementData.Default;
}
