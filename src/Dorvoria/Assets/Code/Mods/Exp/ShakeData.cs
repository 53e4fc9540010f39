using UnityEngine;

/// <summary>
/// A camera shake: how long, how strong (position and rotation), how fast, and how far from its source it is felt.
/// </summary>
[CreateAssetMenu(menuName = "Game/Shake")]
public class ShakeData : ScriptableObject
{
    [Tooltip("Duration in seconds")] public float Duration = 0.3f;
    [Tooltip("Position amplitude in meters")] public Vector3 PositionAmplitude = new Vector3(0.02f, 0.02f, 0f);
    [Tooltip("Rotation amplitude in degrees")] public Vector3 RotationAmplitude = new Vector3(1f, 1f, 0.5f);
    [Tooltip("Oscillations per second")] public float Frequency = 20f;
    [Tooltip("Distance from the source where the shake fades out, 0 for everywhere")] public float Range;
}
