using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Weapon receiver that allows healing of others if it is possible to target them.
/// Use a non-lethal receiver to heal (weapon will have two receivers in this case).
/// Supports self-healing (when not aiming at a player).
/// </summary>
public class WeaponReceiverHeal : WeaponReceiver
{
    private PlayerHealth m_health;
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
        // Fire keeps the current target. The hit is applied only when the test passes.
        if (HitTest(in stats, true, out HitData hit, out Health _))
        {
            HitHelper.Apply(ref hit, Weapon.netIdentity);
        }
    }

    /// <summary>
    /// Aiming at the player is often required when player has bright skin color.
    /// </summary>
    public override bool Aim(in AmmoStats stats, Transform target, Vector3 targetOffset, out Vector3 direction)
    {
        // When the target is the user, aim along the user's facing instead of calling the base
        // aim.
        if (target == Weapon.User.transform)
        {
            direction = target.forward;
            return true;
        }

        return base.Aim(stats, target, targetOffset, out direction);
    }

    /// <summary>
    /// Checks hit as usual, but also checks the state of an object.
    /// </summary>
    public override bool HitTest(in AmmoStats stats, out HitData hit)
    {
        return HitTest(in stats, Weapon.Trigger.IsAttacking, out hit, out _);
    }

    /// <summary>
    /// With holdTarget set, only the target cached by an earlier non-holding test is reused and no
    /// raycast runs. A cached target that leaves range gives false.
    /// </summary>
    public bool HitTest(in AmmoStats stats, bool holdTarget, out HitData hit, out Health health)
    {
        // use existing object
        GameObject prevObject = m_health.GetGameObject();

        if (holdTarget)
        {
            if (prevObject == Weapon.User.gameObject)
            {
                health = m_health;
                HitHelper.SelfHit(Weapon, stats, out hit);
                // Dead targets and targets at Level 1 or above are never healed.
                return !m_health.IsDead && m_health.Level < 1f;
            }
            else if (m_health != null && stats.InRange(Weapon.User.AimOrigin.Position, m_health.transform, m_localPoint, out Vector3 worldPoint))
            {
                // The cached hit keeps its other data, but its position is recomputed from the
                // stored local point.
                hit = m_hit;
                hit.Position = worldPoint;
                health = m_health;
                return !m_health.IsDead && m_health.Level < 1f;
            }
        }
        else
        {
            // check the object below the ret
            if (HitHelper.RaycastHit(User, Weapon, stats, User.AimingRay, stats.Range, 0, User.HitIgnoreRoot, false, out hit) &&
                hit.Root.TryCacheComponentSafe(ref m_health))
            {
                m_hit = hit;
                // Stored in the target's local space, so a held hit follows the target as it
                // moves.
                m_localPoint = m_health.transform.InverseTransformPoint(hit.Position);

                health = m_health;
                return !m_health.IsDead && m_health.Level < 1f;
            }
            else if (User.TryCacheComponentSafe(ref m_health))
            {
                // No player under the reticle, so self-heal.
                health = m_health;
                HitHelper.SelfHit(Weapon, stats, out hit);
                return !m_health.IsDead && m_health.Level < 1f;
            }
        }

        health = null;
        hit = default;
        return false;
    }
}
