/*
 * Definition asset holding the settings used to lay out a train's wagons: the corridor curve
 * shape, wagon spacing and track height, a prefab for each position in the train, and the segment
 * upgrade items.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Train wagon setup")]
public class TrainWagonSetup : Definition
{
    /// <summary>
    /// Range limits the inspector slider to 0 to 1; position uses a strength of 0.45 by default,
    /// while rotation uses 0.
    /// </summary>
    [Tooltip("The strength of the bezier curve on which the corridor is placed for position")]
    [Range(0, 1)]
    public float CorridorPositionBezierStrength = 0.45f;
    [Tooltip("The strength of the bezier curve on which the corridor is placed for rotation")]
    [Range(0, 1)]
    public float CorridorRotationBezierStrength = 0f;
    [Tooltip("Distance between wagons, length of the corridor (when straight)")]
    [Range(0.0f, 25.0f)]
    public float WagonDistance = 4.0f;
    [Tooltip("Train is safe when it's position is more than Length + SafetyDistance")]
    public float SafetyDistance = 30.0f;
    [Tooltip("The height of the tracks above the path.")]
    [Range(-10.0f, 10.0f)]
    public float TrackHeight = 3.7f;
    /// <summary>
    /// The three prefabs are chosen by position, so a train uses the first and last prefabs once
    /// each and the middle prefab for every wagon between them.
    /// </summary>
    [Tooltip("The prefab which is used as first wagon")]
    [NotNull]
    public Wagon FirstWagonPrefab;
    [Tooltip("The prefab which is used as all other wagons, except first and last")]
    [NotNull]
    public Wagon MiddleWagonPrefab;
    [Tooltip("The prefab which is used as last wagon")]
    [NotNull]
    public Wagon LastWagonPrefab;
    /// <summary>
    /// Starts as EmptyArray&lt;TrainEngineItemDefinition&gt;.Value instead of null.
    /// </summary>
    [Tooltip("Segment upgrades")]
    [NotNull]
    [SerializeField]
    public TrainEngineItemDefinition[] SegmentUpgrades = EmptyArray<TrainEngineItemDefinition>.Value;
}
