/*
 * Lets tracked lookups reach the Projectile; Reset fills it from the same object.
 */
using UnityEngine;

public class DetonatedProjectileLookup : TrackingBehaviour<DetonatedProjectileLookup>
{
    [SerializeField, NotNull]
    Projectile m_projectile;

    public Projectile Projectile => m_projectile;

    void Reset()
    {
        TryGetComponent(out m_projectile);
    }
}
