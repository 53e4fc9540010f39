/*
 * Handles footstep events for the player. A step plays only when the smoothed input velocity
 * reaches the minimum speed, the minimum interval has passed and the actuator reports ground. The
 * clip is chosen for the ground collider's physics material.
 */
using JetBrains.Annotations;
using UnityEngine;

public class PlayerFootstepsAudio : EventHandlerBehaviour<FootstepEvent>
{
    [Tooltip("Minimum interval in seconds between two footsteps\r\nUseful when animation blending produces two footsteps close to each other")]
    [SerializeField]
    private float m_minimumInterval = 0.2f;

    [Tooltip("Minimum speed required to play footsteps")]
    [SerializeField]
    private float m_minimumSpeed = 0.75f;

    [NotNull]
    [SerializeField]
    private AudioMaterialDefinition m_definition;

    [NotNull]
    [SerializeField]
    private AudioSource m_source;

    [NotNull]
    [SerializeField]
    private PlayerAnimation m_animation;

    [NotNull]
    [SerializeField]
    private CharacterActuator m_actuator;

    private TimeOffset m_lastFootstepTime;

    protected override void Reset()
    {
        base.Reset();
        m_source = GetComponentInChildren<AudioSource>();
        m_animation = GetComponentInParent<PlayerAnimation>();
        m_actuator = GetComponentInParent<CharacterActuator>();
    }

    protected override void OnEvent(FootstepEvent args)
    {
        // Speed comes from animation input rather than physical velocity; with no ground there is
        // no sound and no timestamp update.
        if (m_animation.InputVelocitySmooth.sqrMagnitude >= MathUtil.Square(m_minimumSpeed) &&
            m_lastFootstepTime.Elapsed >= TimeOffset.FromSeconds(m_minimumInterval) &&
            m_actuator.Ground != null)
        {
            m_lastFootstepTime = TimeOffset.Now;
            // A ground collider without a shared material passes null, which GetClips resolves as
            // for any material.
            m_definition.Play(args.FootIndex, m_actuator.Ground.sharedMaterial, m_source);
        }
    }
}
