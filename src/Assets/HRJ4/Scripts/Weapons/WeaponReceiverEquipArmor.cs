/*
 * Lets a weapon equip armor from an ArmorDefinition onto the aimed-at object or, failing that,
 * onto its own user. HitTest picks the target: while held it reuses the target cached by the last
 * raycast test, otherwise it raycasts along the user's aiming ray. Firing re-runs the test with
 * the target held and writes armor only on the server, and each successful test also requires the
 * target's HP below the definition's MaxHP.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Allows player to equip armor.
/// </summary>
public class WeaponReceiverEquipArmor : WeaponReceiver, IStatsProvider
{
#pragma warning disable 0169, 0414
    [NotNull, SerializeField]
    private ArmorDefinition m_definition = null;
#pragma warning restore 0169, 0414

    /// <summary>
    /// These three fields are written together after a raycast hit, so a later held test can reuse
    /// that target.
    /// </summary>
    private Armor m_armor;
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
        // HitTest runs before the server check, so clients still evaluate it, but only the server
        // writes armor.
        if (HitTest(stats, true, out HitData hit, out Armor armor) && NetworkServer.active)
        {
            armor.SetArmor(m_definition, 1f);
        }
    }

    /// <summary>
    /// Aiming at the player is often required when player has bright skin color.
    /// </summary>
    public override bool Aim(in AmmoStats stats, Transform target, Vector3 targetOffset, out Vector3 direction)
    {
        if (target == Weapon.User.transform)
        {
            // Targeting the user itself returns the user's forward direction instead of the base
            // aim toward a point.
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
        // While the trigger is attacking, the cached target is held, so a continuous press keeps
        // equipping the same object.
        return HitTest(stats, Weapon.Trigger.IsAttacking, out hit, out _);
    }

    public bool HitTest(in AmmoStats stats, bool holdTarget, out HitData hit, out Armor armor)
    {
        // use existing object
        GameObject prevObject = m_armor.GetGameObject();

        if (holdTarget)
        {
            if (prevObject == Weapon.User.gameObject)
            {
                armor = m_armor;
                HitHelper.SelfHit(Weapon, stats, out hit);
                return CanEquipArmor();
            }
            else if (m_armor != null && stats.InRange(Weapon.User.AimOrigin.Position, m_armor.transform, m_localPoint, out Vector3 worldPoint))
            {
                // The stored hit is reused, but its position is recomputed from the local point so
                // it follows the moving target.
                hit = m_hit;
                hit.Position = worldPoint;

                armor = m_armor;
                return CanEquipArmor();
            }
        }
        else
        {
            // check the object below the ret
            if (HitHelper.RaycastHit(User, Weapon, stats, User.AimingRay, stats.Range, 0, User.HitIgnoreRoot, false, out hit) &&
                hit.Root.TryCacheComponentSafe(ref m_armor))
            {
                m_hit = hit;
                // Kept in the armor's local space so InRange can map it back to world space on
                // later held tests.
                m_localPoint = m_armor.transform.InverseTransformPoint(hit.Position);

                armor = m_armor;
                return CanEquipArmor();
            }
            else if (User.TryCacheComponentSafe(ref m_armor))
            {
                // Nothing armored under the reticle, so the user's own armor is equipped instead.
                armor = m_armor;
                HitHelper.SelfHit(Weapon, stats, out hit);
                return CanEquipArmor();
            }
        }

        armor = null;
        hit = default;
        return false;
    }

    /// <summary>
    /// Test logic whether armor should be equipped.
    /// </summary>
    protected virtual bool CanEquipArmor()
    {
        // With MaxHP 100, armor at 100 is rejected and armor at 99 is accepted.
        return m_armor.HP < m_definition.MaxHP;
    }

    void IStatsProvider.GetStats(PropertySet result)
    {
        // Healing is removed and PlayerArmor is set to the definition's MaxHP in the result.
        result.Remove(RuntimeAssetCache<DynamicStats>.Instance.Healing);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.PlayerArmor, m_definition.MaxHP);
    }
}
