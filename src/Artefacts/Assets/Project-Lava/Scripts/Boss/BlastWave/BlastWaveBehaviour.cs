using UnityEngine;

/// <summary>
/// Behaviours that want to get notified when blast waves hit, need to derive from this component
/// </summary>
public abstract class BlastWaveBehaviour : TrackingBehaviour<BlastWaveBehaviour>
{
    [SerializeField]
    [Tooltip("Object will ignore distance, when still not hit when blast wave ends, it gets hit")]
    private bool m_ignoreDistance = false;
    [SerializeField]
    [Tooltip("Ignore blast wave when object is spawned inside it")]
    private bool m_ignoreWhenSpawnedInside = false;
    public bool IgnoreDistance => m_ignoreDistance;
    public bool IgnoreWhenSpawnedInside => m_ignoreWhenSpawnedInside;

    public abstract void OnHit(BlastWave blastWave);
}
