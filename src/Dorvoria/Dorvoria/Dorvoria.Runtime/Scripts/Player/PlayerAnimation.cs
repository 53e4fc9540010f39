/*
 * Drives the character's animators each frame from movement, health and tool state, and fires jump
 * and land events. Update compares the actuator's in-air flag with last frame's value to detect
 * take-off and landing, then eases a smoothed input velocity toward the live target. It writes
 * that velocity and the other state into animator parameters on the ToolUser's animators.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerAnimation : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private PlayerMovement m_movement = null;

    [NotNull]
    [SerializeField]
    private Health m_health = null;

    [NotNull]
    [SerializeField]
    private ToolUser m_user = null;

    [SerializeField]
    private UnityEvent m_jumpEvent = null;

    [SerializeField]
    private UnityEvent m_landEvent = null;

    /// <summary>
    /// How fast character accelerates, only applies to animation
    /// </summary>
    [SerializeField]
    [Tooltip("How fast character accelerates, only applies to animation")]
    private float m_animationAcceleration = 12;

    /// <summary>
    /// How fast character decelerates, only applies to animation
    /// </summary>
    [SerializeField]
    [Tooltip("How fast character decelerates, only applies to animation")]
    private float m_animationDeceleration = 35;

    /// <summary>
    /// Animation-only copy of the input velocity, eased toward the target so blend trees don't
    /// snap.
    /// </summary>
    private Vector2 m_inputSmoothed;
    /// <summary>
    /// In-air flag from the previous Update, needed to detect the frame where the state changes.
    /// </summary>
    private bool m_inAir;
    private bool m_jumping;

    public CharacterActuator Actuator => m_movement.Actuator;

    [DisplayPlay]
    public Vector2 InputVelocity => Actuator.LastResults.InputVelocity;

    [DisplayPlay]
    public Vector2 InputVelocitySmooth => m_inputSmoothed;

    private void Update()
    {
        // Landing: the character was airborne last frame and is grounded now.
        if (m_inAir && !Actuator.CurrentState.InAir)
        {
            m_jumping = false;
            m_landEvent.Invoke();

            m_user.Animators.SetBool(AnimatorHash.Jump, false);
        }
        else if (!m_jumping && !m_inAir && Actuator.CurrentState.InAir && Actuator.CurrentState.VerticalSpeed > 0)
        {
            m_jumping = true;
            m_jumpEvent.Invoke();

            m_user.Animators.SetBool(AnimatorHash.Jump, true);
        }

        // Stored only after both checks, since they need last frame's value.
        m_inAir = Actuator.CurrentState.InAir;

        var target = m_movement.IsOnLadder ? m_movement.LadderVelocity : Actuator.LastResults.InputVelocity;
        var delta = target - m_inputSmoothed;
        // Per axis, the accelerate rate is used when the step points the same way as the current
        // value, and the decelerate rate otherwise. Example: x at 0.5 toward 1 moves at 12 per
        // second, toward 0 at 35. Mathf.Sign(0) is 1, so from rest a negative target uses the
        // deceleration rate.
        var speed = new Vector2(
            Mathf.Sign(delta.x) == Mathf.Sign(m_inputSmoothed.x) ? m_animationAcceleration : m_animationDeceleration,
            Mathf.Sign(delta.y) == Mathf.Sign(m_inputSmoothed.y) ? m_animationAcceleration : m_animationDeceleration
        );
        m_inputSmoothed = m_inputSmoothed.MoveTowardsSeparate(target, speed * Time.deltaTime);

        // Speed takes the forward (y) component and Strafe the sideways (x) one.
        m_user.Animators.SetFloat(AnimatorHash.Speed, m_inputSmoothed.y);
        m_user.Animators.SetFloat(AnimatorHash.Strafe, m_inputSmoothed.x);
        m_user.Animators.SetFloat(AnimatorHash.MovementSpeed, m_inputSmoothed.magnitude);
        m_user.Animators.SetFloat(AnimatorHash.LookAngle, m_user.LookAngle);
        m_user.Animators.SetFloat(AnimatorHash.AimAngle, m_user.AimAngle);
        m_user.Animators.SetBool(AnimatorHash.InAir, m_inAir);
        m_user.Animators.SetBool(AnimatorHash.Ladder, m_movement.IsOnLadder);
        m_user.Animators.SetBool(AnimatorHash.Crouch, m_movement.IsCrouching);
        m_user.Animators.SetBool(AnimatorHash.Dead, m_health.IsDead);
    }
}
