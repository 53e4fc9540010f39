/*
 * Sets incoming lava damage to zero while any of the listed animations is playing. All other
 * damage types, and lava damage when no listed animation plays, pass through unchanged.
 */
using System;
using UnityEngine;

public class LavaDamageFilter : HealthFilter
{
    [NotNull, TooltipAttribute("Lava damage is ignored when any of following animations is playing")]
    [UnityEngine.SerializeField] private SimpleAnimation[] m_animations = EmptyArray<SimpleAnimation>.Value;

    public override void OnDamage(ref DamageEvent damage)
    {
        if (damage.DamageType == DamageType.Lava)
        {
            if (IsAnimationPlaying(m_animations))
            {
                damage.Damage = 0;
            }
        }
    }

    /// <summary>
    /// Returns on the first animation found playing. An empty list gives false, so lava damage is
    /// never blocked.
    /// </summary>
    bool IsAnimationPlaying(ReadOnlySpan<SimpleAnimation> animations)
    {
        foreach (var anim in animations)
            if (anim.IsPlaying)
                return true;

        return false;
    }
}
