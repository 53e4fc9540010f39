/*
 * Treats a position as safe when it lies inside the collider or within 0.1 units of it.
 */
using UnityEngine;

public class BlastWaveSafeZone : TrackingBehaviour<BlastWaveSafeZone>
{
    [NotNull]
    public Collider SafeCollider;

    public bool IsSafe(Vector3 position)
    {
        return Vector3.SqrMagnitude(SafeCollider.ClosestPoint(position) - position) < 0.01f;
    }
}
