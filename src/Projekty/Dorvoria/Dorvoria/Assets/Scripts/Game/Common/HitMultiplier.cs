using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Pool;
using UnityEngine.Profiling;

#if PROFILE
using Unity.Profiling;
#endif

/// <summary>
/// HitModifier that multiplies the damage based on the multilpier
/// </summary>
public class HitMultiplier : HitModifier
{
    [SerializeField]
    private float m_multiplier = 1;

    public float Multiplier => m_multiplier;

    /// <inheritdoc />
    public override void OnHit(ref HitData hit)
    {
        if ((hit.Flags & HitFlags.DirectHit) == 0 && hit.HitIndex != 0)
            return;

        hit.Stats.Damage *= m_multiplier;
    }
}
