/*
 * Turns local player input into camera look and movement commands each frame while the movement
 * input component has input, and clears movement input otherwise or on disable. Jump, sprint and
 * crouch are read only when full input is active or no conflicting action is held. Sprint and
 * crouch exclude each other, and each supports hold or toggle modes from Options. Position and
 * rotation are also saved and loaded.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerController : MonoBehaviour, IPersistentBehaviour<DataPlayerController>
{
    [NotNull]
    [SerializeField]
    private Transform m_pitchPivot = null;

    [NotNull]
    [SerializeField]
    private Health m_health = null;

    [NotNull]
    [SerializeField]
    private PlayerMovement m_movement = null;

    [NotNull]
    [SerializeField]
    private FirstPersonCamera m_camera = null;

    [NotNull]
    [SerializeField]
    private InputComponent m_fullInput = null;

    [NotNull]
    [SerializeField]
    private InputComponent m_movementInput = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_move = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_look = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_jump = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_sprint = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_crouch = null;

    /// <summary>
    /// While any of these actions is performed, and full input is absent, jump, sprint and crouch
    /// read as off.
    /// </summary>
    [NotNull]
    [SerializeField]
    private InputActionReference[] m_conflictActions = EmptyArray<InputActionReference>.Value;

    [SerializeField]
    private PlayerMouseLook m_mouseLook = new PlayerMouseLook();

    /// <summary>
    /// Sprint and crouch states from the previous frame, used for toggling and for mutual
    /// exclusion.
    /// </summary>
    private bool m_sprinting;
    private bool m_crouching;

    public FirstPersonCamera Camera => m_camera;

    private void OnDisable()
    {
        m_movement.ResetInput();
    }

    private void Update()
    {
        if (m_movementInput.HasInput)
        {
            // Slower sensitivity when zoomed in
            var move = m_move.action.ReadValue<Vector2>();
            var look = m_look.action.ReadValue<Vector2>() * m_camera.FovScale;
            // Extra aim multiplier applies only when zoomed (target FOV scale below 0.95) and the
            // look comes from a non-pointer control.
            if (m_camera.TargetFovScale < 0.95f && m_look.action.activeControl != null && !(m_look.action.activeControl is Pointer))
                look *= Options.Instance.CameraAimSensitivityMultiplier;
            var jump = false;
            var hasSprint = false;
            var hasCrouch = false;

            // When blocked, sprint and crouch become false, which also clears any toggled state.
            if (m_fullInput.HasInput || !HasActionConflicts())
            {
                jump = m_jump.action.triggered;
                // Sprint needs non-zero movement input, and crouch is dropped on a jump frame.
                hasSprint = UpdateAction(m_sprint, m_sprinting, Options.Instance.ToggleSprint) && move.sqrMagnitude > 0;
                hasCrouch = UpdateAction(m_crouch, m_crouching, Options.Instance.ToggleCrouch) && !jump;
            }
            
            // The action that just turned on wins. If both turn on in the same frame, the first
            // rule drops sprint, so crouch stays.
            if (!m_crouching & hasCrouch)
                hasSprint = false;
            if (!m_sprinting & hasSprint)
                hasCrouch = false;
            m_sprinting = hasSprint;
            m_crouching = hasCrouch;

            // When dead, only horizontal look is applied, and only to the pitch pivot. When alive,
            // the pivot's local Y and Z rotation are zeroed before yaw goes to the body and pitch
            // to the pivot.
            if (m_health.IsDead)
                m_mouseLook.LookRotation(look.x, m_pitchPivot);
            else
            {
                m_pitchPivot.SetLocalRotationY(0);
                m_pitchPivot.SetLocalRotationZ(0);
                m_mouseLook.LookRotation(look.x, look.y, transform, m_pitchPivot);
            }

            m_movement.SetInput(move, jump, m_sprinting, m_crouching);
        }
        else
            m_movement.ResetInput();
    }

    /// <summary>
    /// Toggle mode flips the state on each trigger and keeps it otherwise. Hold mode returns
    /// whether the action is currently performed.
    /// </summary>
    private static bool UpdateAction(InputAction action, bool isActive, bool toggle)
    {
        if (toggle)
        {
            if (action.triggered)
                return !isActive;
            else
                return isActive;
        }
        else
            return action.IsPerformed();
    }

    /// <summary>
    /// Returns true if any listed action is performed. An empty list returns false.
    /// </summary>
    private bool HasActionConflicts()
    {
        foreach (var action in m_conflictActions)
        {
            if (action.action.IsPerformed())
                return true;
        }

        return false;
    }

    void IPersistentBehaviourBase<DataPlayerController>.Save(DataPlayerController data)
    {
        data.Position = transform.position;
        data.Rotation = transform.rotation;
    }

    void IPersistentBehaviour<DataPlayerController>.Load(DataPlayerController data)
    {
        transform.SetPositionAndRotation(data.Position, data.Rotation);
    }
}
