/*
 * Raises an Eruption DamageEvent on its own object when a blast wave hits, with the direction
 * pointing from the object toward the wave.
 */
using UnityEngine;

/// <summary>
/// Causes massive damage when hit with blast wave
/// </summary>
public class BlastWaveDamage : BlastWaveBehaviour
{
    [SerializeField]
    private float m_damage = 1000000f;

    public override void OnHit(BlastWave blastWave)
    {
        var hitPosition = transform.position;
        var hitDirection = (blastWave.transform.position - hitPosition).normalized;
        // Objects without an InteriorBehaviour are always damaged; those with one are damaged only
        // while not inside.
        if (!gameObject.TryGetComponentSafe(out InteriorBehaviour interior) || !interior.IsInside)
        {
            gameObject.Raise(new DamageEvent(m_damage, DamageType.Eruption, hitPosition, hitDirection, blastWave.gameObject));
        }
    }
}
