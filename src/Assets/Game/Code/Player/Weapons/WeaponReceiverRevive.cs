using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Weapon receiver that revives downed target agents instead of damaging player.
/// </summary>
public class WeaponReceiverRevive : WeaponReceiver
{
    private PlayerRespawn m_respawn;
    private HitData m_hit;
    private Vector3 m_localPoint;

    private void OnEnable()
    {
        if (Weapon.User.isLocalPlayer)
        {
            WeaponHealthPreview.Enable(this, true);
        }
    }

    private void OnDisable()
    {
        WeaponHealthPreview.Enable(this, false);
    }

    protected override void OnFireInternal(in AmmoStats stats)
    {
        // Trigger only when making contact, not preview
        if (HitTest(stats, true, out var hit, out var respawn) && NetworkServer.active)
        {
            respawn.Revive(Mathf.Clamp(Mathf.Abs(stats.Damage), 0.001f, 1f), Weapon.User.netIdentity);
        }
    }

    public override bool HitTest(in AmmoStats stats, out HitData hit)
    {
        return HitTest(stats, Weapon.Trigger.IsAttacking, out hit, out _);
    }

    /// <summary>
    /// Tests hit on revive point.
    /// </summary>
    /// <param name="holdTarget">Should it try to hold the target if it looses line of sight?</param>
    /// <param name="hit">The target hit.</param>
    /// <param name="respawn">And the respawn component.</param>
    public bool HitTest(in AmmoStats stats, bool holdTarget, out HitData hit, out PlayerRespawn respawn)
    {
        // Keep alive already targeted
        if (holdTarget && m_respawn != null && stats.InRange(Weapon.User.AimOrigin.Position, m_respawn.transform, m_localPoint, out var inRangePosition))
        {
            hit = m_hit;
            hit.Position = inRangePosition;
            respawn = m_respawn;
            respawn.KeepAlive();
            return m_respawn.CanRevive;
        }

        if (HitHelper.RaycastHit(Weapon.User, Weapon, (HitStats)stats, Weapon.User.AimingRay, stats.Range, 0, Weapon.User.HitIgnoreRoot, false, out hit))
        {
            if (hit.Root.TryCacheComponentSafe(ref m_respawn) && HitsReviveCollider(stats, m_respawn))
            {
                m_hit = hit;
                m_localPoint = m_respawn.transform.InverseTransformPoint(hit.Position);
                respawn = m_respawn;
                return m_respawn.CanRevive;
            }
        }

        respawn = default;
        hit = default;
        return false;
    }

    private bool HitsReviveCollider(in AmmoStats stats, PlayerRespawn respawn)
    {
        var blood = respawn.ReviveCollider;
        return blood.Raycast(Weapon.User.AimingRay, out _, stats.Range);
    }
}
