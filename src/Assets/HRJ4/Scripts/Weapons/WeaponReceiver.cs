using UnityEngine;

/// <summary>
/// Implements an implementation of firing for a specific type of weapon.
/// Provides methods for hit and fire testing.
/// </summary>
public abstract class WeaponReceiver : MonoBehaviour
{
    [NotNull, SerializeField]
    private Weapon m_weapon = null;

    [SerializeField]
    private WeaponRecoil m_recoil = null;

    public Weapon Weapon
    {
        get { return m_weapon; }
    }

    public ToolUser User
    {
        get { return m_weapon != null ? m_weapon.User : null; }
    }

    public WeaponRecoil Recoil
    {
        get { return m_recoil; }
    }

    private void Reset()
    {
        TryGetComponent(out m_weapon);
    }

    public virtual bool Aim(in AmmoStats stats, Transform target, Vector3 targetOffset, out Vector3 direction)
    {
        // set missile's direction until the target is reached or missile is destroyed
        // this allows pointing at the target or position situated behind the target
        Vector3 point = target != null ? target.TransformPoint(targetOffset) : targetOffset;
        direction = Vector3.Normalize(point - Weapon.User.AimOrigin.Position);
        return true;
    }

    /// <summary>
    /// Execute fire behaviour. Recoil and spread are evaluated here since weapon receivers can override recoil behaviour on demand.
    /// </summary>
    public void OnFire(ref AmmoStats stats)
    {
        if (Recoil != null)
        {
            Recoil.IncreaseRecoil(stats, out stats.Spread);
        }

        Weapon.NotifyFire(ref stats);

        OnFireInternal(stats);
    }

    /// <summary>
    /// Checks whether the weapon actually hits expected object.
    /// </summary>
    public abstract bool HitTest(in AmmoStats stats, out HitData hit);

    /// <summary>
    /// Execute fire behaviour, recoil and spread can be evaluated at this point.
    /// </summary>
    protected abstract void OnFireInternal(in AmmoStats stats);
}
