/*
 * A cooldown trigger whose fire rate follows a spin value between 0 and 1. In each FixedUpdate,
 * spin rises over m_spinUpTime while the trigger is firing or charging and the weapon is not
 * reloading; otherwise it falls over m_spinDownTime. The server or the authoritative client
 * decides whether it is spinning and marks the state dirty. The flag and the spin are packed into
 * one byte for the other peers, who apply them unless they hold authority. The effective cooldown
 * is divided by the spin, and firing needs spin above a minimum. Each spin change raises
 * m_spinChanged and drives the animator's Charge value, the charge audio and the spinning object.
 */
using UnityEngine;
using UnityEngine.Events;
using Unity.Mathematics;
using UnityEngine.Networking;

public class WeaponTriggerSpinUp : WeaponTriggerCooldown
{
    private bool m_isSpinning;
    private float m_spinProgress;

    [SerializeField][Tooltip("Full charge time")]
    private float m_spinUpTime = 0.1f;
    [SerializeField][Tooltip("Full discharge time")]
    private float m_spinDownTime= 0.1f;
    [SerializeField][Tooltip("Minimum spin required for firing")]
    [Range(0, 1)]
    private float m_minimumSpin;
    [SerializeField][Tooltip("Audiosource that plays the charge sound")]
    private AudioSource m_chargeAudio;
    [SerializeField][Tooltip("Object active when spinning")]
    private Object m_spinning;
    [SerializeField] private UnityEvent<float> m_spinChanged;

    [Display(40)]
    public float SpinProgress
    {
        set => SetSpinProgress(value);
        get => m_spinProgress;
    }

    /// <summary>
    /// For example, a Cooldown of 0.1 at spin 0.5 gives 0.2; at spin 0 the 1e-3 floor gives 100
    /// instead of dividing by zero.
    /// </summary>
    public float CurrentCooldown => Cooldown / Mathf.Max(1e-3f, SpinProgress);

    /// <summary>
    /// The comparison is strict, so even with a minimum of 0 the spin must be above zero to fire.
    /// </summary>
    public override bool IsReady => ElapsedTime >= CurrentCooldown && SpinProgress > m_minimumSpin;

    /// <summary>
    /// Reloading only waits for the base cooldown and ignores spin.
    /// </summary>
    public override bool CanReload => ElapsedTime >= Cooldown;

    public WeaponTriggerSpinUp()
    {
        m_channel = 1;
    }

    [Validate("Spin up time and spin down time must be greater than zero")]
    private bool ValidateSpinUps => m_spinUpTime > 0 && m_spinDownTime > 0;

    protected override void OnDisable()
    {
        // Assigning through the property also raises m_spinChanged when the spin was not already
        // 0.
        SpinProgress = 0;
        m_isSpinning = false;
        IsCharging = false;
        if(m_spinning != null)
        {
            m_spinning.SetActive(false);
        }
        base.OnDisable();
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if(NetworkServer.active || hasAuthority)
        {
            var shouldSpin = (IsFiring || IsCharging) && !Weapon.IsReloading;
            if(shouldSpin != m_isSpinning)
            {
                m_isSpinning = shouldSpin;
                SetDirtyBit(uint.MaxValue);
            }
        }

        // A negative time makes the step below negative, so the spin winds down.
        var spinTime = m_isSpinning ? m_spinUpTime : -m_spinDownTime;
        // For example, with a fixedDeltaTime of 0.02 and a spin-up time of 0.1, the spin rises 0.2
        // per step and is full after 5 steps.
        var slotSpinUp = Time.fixedDeltaTime/spinTime;
        SpinProgress = Mathf.Clamp01(SpinProgress + slotSpinUp);

        Weapon.SetAnimatorFloat(AnimatorHash.Charge, SpinProgress);

        if(m_chargeAudio != null)
        {
            if(m_isSpinning)
            {
                if(!m_chargeAudio.isPlaying)
                    m_chargeAudio.Play();
            }
            else
            {
                // Stop runs on every step that is not spinning, not only on the transition.
                m_chargeAudio.Stop();
            }
        }

        if(m_spinning != null)
        {
            m_spinning.SetActive(m_isSpinning);
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        var bitfield = new SmallBitFieldBuffer();
        bitfield.Write(m_isSpinning);
        // The spin is quantized to 7 bits (128 levels); with the 1-bit flag, the total fits the
        // single byte written below.
        bitfield.WriteUNorm(SpinProgress, 7);
        writer.WriteByte((byte)bitfield.BitField.Bits);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // The byte is read even when authority discards it, so the reader stays aligned with what
        // OnSerialize wrote.
        var bitfield = new SmallBitFieldBuffer((ulong)reader.ReadByte());
        // The authoritative side keeps its own locally driven state instead of the echoed values.
        if(!hasAuthority)
        {
            m_isSpinning = bitfield.Read();
            SpinProgress = bitfield.ReadUNorm(7);
        }
    }

    private void SetSpinProgress(float value)
    {
        // The event fires only on a real change, so repeated clamped values at 0 or 1 stay silent.
        if(m_spinProgress != value)
        {
            m_spinProgress = value;
            m_spinChanged.Invoke(m_spinProgress);
        }
    }
}
