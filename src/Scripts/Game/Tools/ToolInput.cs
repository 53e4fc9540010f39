/*
 * Reads the local player's fire, alt-fire, reload and ammo-switch actions each frame and passes
 * them to PlayerMovement through SetToolInput, but only while this client has authority and input
 * is enabled. Sprinting blocks both fire and alt-fire. Alt-fire is either held, or flipped on each
 * press when AltFireToggle and the ToggleZoom option are both on, and it is kept in m_altFiring
 * between frames. The InputActionState fields are written only by SetState and are cleared on
 * disable, with alt-fire also cleared by ResetInput.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Handles input from local human player 
/// </summary>
[DefaultExecutionOrder(-1)]
public class ToolInput : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private InputComponent m_input;

    [NotNull]
    [SerializeField]
    private PlayerMovement m_movement;

    [NotNull]
    [SerializeField]
    private InputActionReference m_fire;

    [NotNull]
    [SerializeField]
    private InputActionReference m_altFire;

    [NotNull]
    [SerializeField]
    private InputActionReference m_reload;

    [NotNull]
    [SerializeField]
    private InputActionReference m_nextAmmo;

    [NotNull]
    [SerializeField]
    private InputActionReference m_previousAmmo;

    [NonSerialized]
    private InputActionState m_fireState;

    [NonSerialized]
    private InputActionState m_altFireState;

    [NonSerialized]
    private InputActionState m_reloadState;

    [NonSerialized]
    private InputActionState m_nextAmmoState;

    [NonSerialized]
    private InputActionState m_previousAmmoState;

    [NonSerialized]
    private bool m_altFireToggle;

    /// <summary>
    /// Latched alt-fire value; in toggle mode it persists across frames until the next press,
    /// ResetInput or sprinting clears it.
    /// </summary>
    [NonSerialized]
    private bool m_altFiring;

    /// <summary> Input component. </summary>
    public InputComponent Input => m_input;

    /// <summary> Input state for Fire. </summary>
    public InputActionState FireState => m_fireState;

    /// <summary> Input state for AltFire. </summary>
    public InputActionState AltFireState => m_altFireState;

    /// <summary> Input state for Reload. </summary>
    public InputActionState ReloadState => m_reloadState;

    /// <summary> Input state for NextAmmo. </summary>
    public InputActionState NextAmmoState => m_nextAmmoState;

    /// <summary> Input state for PreviousAmmo. </summary>
    public InputActionState PreviousAmmoState => m_previousAmmoState;

    public InputAction Fire => m_fire.action;
    public InputAction AltFire => m_altFire.action;
    public InputAction Reload => m_reload.action;
    public InputAction NextAmmo => m_nextAmmo.action;
    public InputAction PreviousAmmo => m_previousAmmo.action;

    public bool AltFireToggle
    {
        get => m_altFireToggle;
        set => m_altFireToggle = value;
    }

    /// <summary>
    /// Sprinting disables fire; HasFireInput also requires the input component to be enabled and to
    /// have input.
    /// </summary>
    public bool CanFire => !m_movement.IsSprinting;
    public bool HasInput => m_input.enabled && m_input.HasInput;
    public bool HasFireInput => HasInput && CanFire;

    private void OnDisable()
    {
        // Clears the stored states so a re-enabled component does not report buttons held from
        // before it was disabled.
        m_fireState = default;
        m_altFireState = default;
        m_reloadState = default;
        m_nextAmmoState = default;
        m_previousAmmoState = default;
    }

    private void Update()
    {
        if (m_movement.netIdentity.hasAuthority && HasInput)
        {
            bool leftHand = CanFire && m_fire.action.IsPerformed();

            if (CanFire)
            {
                if (m_altFireToggle && Options.Instance.ToggleZoom)
                {
                    if (m_altFire.action.triggered)
                        m_altFiring = !m_altFiring;
                }
                else
                {
                    m_altFiring = m_altFire.action.IsPerformed();
                }
            }
            else
            {
                leftHand = false;
                m_altFiring = false;
            }

            // Fire, alt-fire and reload are sent as held state, while the ammo switches use
            // triggered and so count once per press.
            m_movement.SetToolInput(leftHand,
                                    m_altFiring,
                                    m_reload.action.IsPerformed(),
                                    m_nextAmmo.action.triggered,
                                    m_previousAmmo.action.triggered);
        }
    }

    public void ResetInput()
    {
        // Dropping the latch here ends a toggled alt-fire, which would otherwise stay on until the
        // next press.
        m_altFiring = false;
        m_altFireState.SetValue(false);

        // All-false input is only sent by the client with authority, matching the guard in Update.
        if (m_movement.netIdentity.hasAuthority)
            m_movement.SetToolInput(false, false, false, false, false);
    }

    public void SetState(bool fire, bool altFire, bool reload, bool nextAmmo, bool previousAmmo)
    {
        m_fireState.SetValue(fire);
        m_altFireState.SetValue(altFire);
        m_reloadState.SetValue(reload);
        m_nextAmmoState.SetValue(nextAmmo);
        m_previousAmmoState.SetValue(previousAmmo);
    }
}
