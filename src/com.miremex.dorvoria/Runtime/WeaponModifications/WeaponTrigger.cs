/*
 * Abstract networked base for weapon triggers, holding the weapon and its input. Setting IsFiring
 * or IsCharging calls the virtual SetFiring or SetCharging only when the value actually changes.
 * IsAttacking is true from OnAttack, which notifies the weapon, until OnFire, which hands the
 * stats to the receiver, or until the component is disabled. Subclasses decide readiness, and by
 * default reloading is allowed exactly when the trigger is ready.
 */
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.Networking;

public abstract class WeaponTrigger : NetworkBehaviour
{
    [NotNull]
    [SerializeField] private Weapon m_weapon;
    [NotNull]
    [SerializeField] private WeaponInput m_weaponInput;

    private bool m_isFiring;
    private bool m_isCharging;

    public abstract bool IsReady { get; }

    public virtual bool CanReload => IsReady;

    public bool IsFiring
    {
        get => m_isFiring;

        set
        {
            // Because of this guard, overrides of SetFiring only see transitions, never repeated
            // writes of the same value.
            if(m_isFiring != value)
                SetFiring(value);
        }
    }

    public bool IsCharging
    {
        get => m_isCharging;

        set
        {
            if(m_isCharging != value)
                SetCharging(value);
        }
    }

    public bool IsAttacking { get; protected set; }

    public Weapon Weapon => m_weapon;

    public WeaponInput Input => m_weaponInput;

    protected override void Reset()
    {
        base.Reset();
        TryGetComponent(out m_weapon);
        TryGetComponent(out m_weaponInput);
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
        // Clearing the flag here keeps an attack interrupted by disabling from staying reported.
        IsAttacking = false;
    }

    protected virtual void SetFiring(bool isFiring)
    {
        m_isFiring = isFiring;
    }

    protected virtual void SetCharging(bool isCharging)
    {
        m_isCharging = isCharging;
    }

    /// <summary>
    /// The stats are passed by ref, so the weapon's attack handling can change them before the shot
    /// is fired.
    /// </summary>
    protected virtual void OnAttack(ref AmmoStats stats)
    {
        IsAttacking = true;
        Weapon.NotifyAttack(ref stats);
    }

    protected virtual void OnFire(ref AmmoStats stats)
    {
        IsAttacking = false;
        Weapon.Receiver.OnFire(ref stats);
    }
}
