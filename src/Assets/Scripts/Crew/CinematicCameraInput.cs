/*
 * Drives a cinematic camera from player input and deactivates it on cancel, on any exit action, or
 * when the local player is dead or has no Health. While it is enabled, tool input is reset and, if
 * cancel can close it, a HUD notification is shown. When LookAround is set, look input rotates the
 * yaw and pitch transforms, and each falls back to this transform if unset.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class CinematicCameraInput : InputComponent
{
    public bool DeactiveOnCancel = true;

    [SerializeField] private HudNotification m_hudNotification;

    [SerializeField] private Transform m_yaw;
    [SerializeField] private Transform m_pitch;
    [SerializeField] private bool m_deactivateOnDamangeOrDeath = true;

    [NotNull]
    [SerializeField] private InputActionReference m_look;

    [NotNull]
    [SerializeField] private InputActionReference m_cancel;

    [NotNull]
    [SerializeField] private InputActionReference[] m_exit;

    [SerializeField] private PlayerMouseLook m_mouseLook = new PlayerMouseLook();

    public bool LookAround = false;
    private Health m_player;

    protected override void OnEnable()
    {
        base.OnEnable();

        // Reset tool input to avoid interaction while looking
        if (Player.Local.TryGetComponent(out Tools tools) && tools.ToolInput != null)
        {
            tools.ToolInput.ResetInput();
        }

        // The notification is shown only when cancel actually closes the camera, matching
        // IsExitTriggered. OnDisable removes it under the same condition.
        if (DeactiveOnCancel && m_hudNotification != null)
        {
            HudNotifications.Add(m_hudNotification);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (DeactiveOnCancel && m_hudNotification != null)
        {
            HudNotifications.Remove(m_hudNotification);
        }
    }

    protected override void Update()
    {
        base.Update();

        if (m_deactivateOnDamangeOrDeath)
        {
            // A missing Health component counts the same as a dead player.
            if (!Player.Local.TryCacheComponentSafe(ref m_player) || m_player.IsDead)
            {
                gameObject.SetActive(false);
            }
        }

        if (HasInput)
        {
            // Exiting does not return early, so look rotation is still applied for this frame.
            if (IsExitTriggered())
            {
                gameObject.SetActive(false);
            }

            if (LookAround)
            {
                Transform yaw = (m_yaw != null) ? m_yaw : transform;
                Transform pitch = (m_pitch != null) ? m_pitch : transform;

                var lookMove = m_look.action.ReadValue<Vector2>();

                // When both resolve to the same transform, for example when neither is assigned,
                // the single-transform overload of LookRotation is used.
                if (yaw == pitch)
                {
                    m_mouseLook.LookRotation(lookMove.x, lookMove.y, yaw);
                }
                else
                {
                    m_mouseLook.LookRotation(lookMove.x, lookMove.y, yaw, pitch);
                }
            }
        }
    }

    private bool IsExitTriggered()
    {
        // Cancel counts only when DeactiveOnCancel is set. Any entry in m_exit triggered this
        // frame always exits.
        if (DeactiveOnCancel && m_cancel.action.triggered)
        {
            return true;
        }

        foreach (var exit in m_exit)
        {
            if (exit.action.triggered)
            {
                return true;
            }
        }
        return false;
    }
}
