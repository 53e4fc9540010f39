/*
 * Tracks whether a weapon is aimed and exposes a 0–1 interpolator for animations that follows the
 * time since the last state change. The server or the owning client reads the alt-fire input each
 * frame, and every copy receives the state through the network serialize and deserialize
 * overrides. All state changes pass through OnChangingState, which blocks aiming while the
 * reloader is reloading, restarts the timer, notifies the weapon and marks the behaviour dirty for
 * syncing.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Manages aiming and provides aim interpolator.
/// </summary>
public class WeaponAiming : NetworkBehaviour
{
    [SerializeField]
    private float m_aimOnDuration = 0.2f;
    [SerializeField]
    private float m_aimOffDuration = 0.1f;
    
    [NotNull]
    [SerializeField]
    private Weapon m_weapon;
    [NotNull]
    [SerializeField]
    private WeaponInput m_weaponInput;

    private bool m_aiming;
    /// <summary>
    /// Starting at float.MaxValue makes the interpolator read as settled (0 while not aiming)
    /// instead of mid-transition.
    /// </summary>
    private float m_elapsedTime = float.MaxValue;

    /// <summary>
    /// Whether currently aiming, use this to aim.
    /// </summary>
    public bool IsAiming
    {
        get => m_aiming;
        protected set => OnChangingState(value);
    }
    
    /// <summary>
    /// The aim interpolator. Use this for the animations.
    /// </summary>
    public float AimInterpolator
    {
        get
        {
            if (m_aiming)
            {
                // For example, with a 0.2 s aim-on duration and 0.1 s elapsed, this gives 0.5; a
                // duration of 0 or less snaps at once.
                return m_aimOnDuration > 0 ? Mathf.Min(1.0f, m_elapsedTime / m_aimOnDuration) : 1.0f;
            }
            
            return m_aimOffDuration > 0 ? 1.0f - Mathf.Min(1.0f, m_elapsedTime / m_aimOffDuration) : 0;
        }
    }
    
    /// <summary>
    /// The weapon whose aiming is handled.
    /// </summary>
    public Weapon Weapon => m_weapon;

    protected override void Reset()
    {
        base.Reset();
        
        m_weapon = GetComponentInParent<Weapon>();
        m_weaponInput = GetComponentInParent<WeaponInput>();        
    }

    private void OnValidate()
    {
        if (m_weapon.User != null)
        {
            if (m_weapon.User.Animators.Count > 0)
            {
                m_weapon.SetAnimatorFloat(AnimatorHash.AimOnDuration, m_aimOnDuration);
                m_weapon.SetAnimatorFloat(AnimatorHash.AimOffDuration, m_aimOffDuration);
            }
        }
    }

    private void OnEnable()
    {
        IsAiming = false;
        // Reset after the setter, because a state change there sets the timer to 0 and would start
        // a visible transition.
        m_elapsedTime = float.MaxValue;
        
        m_weapon.SetAnimatorFloat(AnimatorHash.AimOnDuration, m_aimOnDuration);
        m_weapon.SetAnimatorFloat(AnimatorHash.AimOffDuration, m_aimOffDuration);
    }
    
    private void OnDisable()
    {
        IsAiming = false;
        m_elapsedTime = float.MaxValue;
    }

    private void Update()
    {
        m_elapsedTime += Time.deltaTime;

        // Other copies skip this and take the state from OnDeserialize.
        if (NetworkServer.active || hasAuthority)
        {
            IsAiming = m_weaponInput.AltFiring;
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WriteBool(IsAiming);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        IsAiming = reader.ReadBool();
    }

    private void OnChangingState(bool aiming)
    {
        // Prevent aiming while reloading
        aiming = aiming && (m_weapon.Reloader == null || !m_weapon.Reloader.IsReloading);
        
        if (m_aiming != aiming)
        {
            m_aiming = aiming;
            m_elapsedTime = 0;
            m_weapon.NotifyAim(aiming, m_weapon.Reloader != null ? m_weapon.Reloader.LoadedAmmo : default);
            // Marks the state dirty so OnSerialize sends the new value.
            SetDirtyBit(0xFFFFFFFF);
        }
    }
}
