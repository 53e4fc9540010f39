/*
 * Makes each of this instance's colliders ignore collisions with every collider of the tracked
 * instances, pair by pair, each time it is enabled.
 */
using UnityEngine;

public class PlayerIgnoreCollisions : TrackingBehaviour<PlayerIgnoreCollisions>
{
    [NotNull]
    [SerializeField]
    private Collider[] m_colliders = EmptyArray<Collider>.Value;

    protected override void OnEnable()
    {
        foreach (var instance in Instances)
        {
            foreach (var collider1 in m_colliders)
            {
                foreach (var collider2 in instance.m_colliders)
                    Physics.IgnoreCollision(collider1, collider2);
            }
        }

        // Pairing runs before the base enable logic.
        base.OnEnable();
    }
}
