/*
 * Plays footstep sounds for a CharacterController by moving a step phase forward in proportion to
 * grounded speed. The step length is interpolated from speed between the walk and run settings.
 * Each FixedUpdate adds the distance divided by the step length, and a sound plays when the
 * fractional phase crosses 0.9. While the controller is airborne or disabled, the phase is held at
 * the middle of a step.
 */
using System;
using UnityEngine;

public class ControllerFootsteps : MonoBehaviour
{
    [SerializeField]
    private CharacterController m_controller;

    [SerializeField]
    private AudioSource m_audioSource;

    [SerializeField]
    [Tooltip("Footstep sounds, random sound will be chosen")]
    private AudioClip[] m_footstepSounds;

    [SerializeField]
    private float m_minStepLength = 0.3f;

    [SerializeField]
    private float m_walkSpeed = 2.1f;

    [SerializeField]
    private float m_walkStepLength = 1;

    [SerializeField]
    private float m_runSpeed = 4.2f;

    [SerializeField]
    private float m_runStepLength = 1.7f;

    /// <summary>
    /// The whole part counts steps and the fraction is the position within the current step.
    /// </summary>
    private double m_step;

    [Display]
    public double Step { get => m_step; set => m_step = value; }

    private void OnEnable()
    {
        m_step = 0;
    }

    private float GetStepLength(float speed)
    {
        // Linear and unclamped: with the defaults, speed 3.15 gives ratio 0.5 and length 1.35,
        // while speed 0 gives ratio -1 and length 0.3.
        var ratio = (speed - m_walkSpeed) / (m_runSpeed - m_walkSpeed);
        return m_walkStepLength + (m_runStepLength - m_walkStepLength) * ratio;
    }

    private void FixedUpdate()
    {
        if (m_controller.enabled && m_controller.isGrounded)
        {
            var speed = m_controller.velocity.magnitude;

            var inStepTime = m_step % 1;
            var stepLength = GetStepLength(speed);
            // At or below the minimum length the phase stays still; speed 0 gives exactly 0.3, so
            // a standing character makes no steps.
            if (stepLength > m_minStepLength)
            {
                // With speed 2.1, fixedDeltaTime 0.02 and length 1, the phase grows by 0.042 per
                // tick.
                var step = speed * Time.fixedDeltaTime / stepLength;
                m_step += step;

                const float leftFootEnd = 0.9f;
                // Uses the fraction from before the increment, so each crossing of 0.9 fires once.
                if (inStepTime < leftFootEnd && inStepTime + step >= leftFootEnd)
                    PlayFootstepSound();
            }
        }
        else
        {
            // 3.7 becomes 3.5, so after landing the phase must advance 0.4 before the next sound.
            m_step = Math.Floor(m_step) + 0.5;
        }
    }

    private void PlayFootstepSound()
    {
        if (m_audioSource != null && m_footstepSounds != null && m_footstepSounds.Length > 0)
        {
            AudioClip clip;
            if (m_footstepSounds.Length == 1)
            {
                clip = m_footstepSounds[0];
            }
            else
            {
                // Picks only from index 1 onward and swaps the chosen clip into slot 0, so the
                // same clip never plays twice in a row; this reorders the serialized array at
                // runtime.
                var index = UnityEngine.Random.Range(1, m_footstepSounds.Length);
                clip = m_footstepSounds[index];
                MathUtil.Swap(ref m_footstepSounds[0], ref m_footstepSounds[index]);
            }

            m_audioSource.PlayOneShot(clip);
        }
    }
}
