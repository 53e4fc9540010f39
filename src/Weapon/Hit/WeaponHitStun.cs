using UnityEngine;

/// <summary>
/// Triggers a stun event on target, received by health script
/// </summary>
public class WeaponHitStun : WeaponHitHandler
{
    [SerializeField]
    private float m_stunDamage = 10;

    public override bool Handle(ref HitData hitData)
    {
        if (m_stunDamage > 0)
            hitData.Root.Raise(new StunEvent(m_stunDamage, hitData.Source.GetGameObject()));
        return false;
    }
}
