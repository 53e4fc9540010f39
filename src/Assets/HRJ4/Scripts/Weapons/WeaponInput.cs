/*
 * Each fixed step, reads the weapon's input state, starts a reload or ammo switch on the weapon's
 * reloader, and sets the weapon's firing flag and this component's alt-fire flag from the fire
 * buttons. The execution order of -1 makes its FixedUpdate run before components at the default
 * order, so they read firing flags set in the same step.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Scripting;

/// <summary>
/// Component that controls triggering firing by pressing button.
/// Spawn this component as first.
/// </summary>
[DefaultExecutionOrder(-1)]
public class WeaponInput : NetworkBehaviour
{
    [NotNull, SerializeField]
    private Weapon m_weapon = null;

    [SerializeField]
    private bool m_useZoomToggleOption = false;

    private bool m_altFiring;

    public bool AltFiring
    {
        get { return m_altFiring; }
    }

    public Weapon Weapon
    {
        get { return m_weapon; }
    }

    protected override void Reset()
    {
        base.Reset();

        TryGetComponent(out m_weapon);
    }

    private void Awake()
    {
        if (m_weapon == null)
        {
            TryGetComponent(out m_weapon);
        }
    }

    private void OnEnable()
    {
        netIdentity.Reset();

        m_altFiring = false;
    }

    private void OnDisable()
    {
        // FixedUpdate stops refreshing the flag once disabled, so it is cleared here; otherwise
        // the weapon would keep the last firing state.
        m_weapon.IsFiring = false;
        m_altFiring = false;
    }

    private void FixedUpdate()
    {
        if (m_weapon.Input != null)
        {
            if (m_weapon.Reloader != null)
            {
                // At most one of reload, next ammo and previous ammo acts per step; reload wins
                // when several trigger in the same step.
                if (m_weapon.Input.ReloadState.Triggered)
                {
                    m_weapon.Reloader.Reload();
                }
                else if (m_weapon.Input.NextAmmoState.Triggered)
                {
                    m_weapon.Reloader.SwitchAmmo(true);
                }
                else if (m_weapon.Input.PreviousAmmoState.Triggered)
                {
                    m_weapon.Reloader.SwitchAmmo(false);
                }
            }

            // Written every step, so a change to the inspector option reaches the input on the
            // next step.
            m_weapon.Input.AltFireToggle = m_useZoomToggleOption;
            // Both flags need CanFire as well as the button; when Input is null they keep their
            // last values.
            m_weapon.IsFiring = m_weapon.Input.CanFire && m_weapon.Input.FireState.IsActuated;
            m_altFiring = m_weapon.Input.CanFire && m_weapon.Input.AltFireState.IsActuated;
        }
    }
}
