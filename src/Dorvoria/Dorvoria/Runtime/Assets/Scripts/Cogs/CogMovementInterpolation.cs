/*
 * Synchronises a cog's position, yaw, ladder flag and ragdoll hip pose through the
 * NetworkInterpolation base. Simulate samples the state and WriteInterpolation writes it. On the
 * receiving side, ReadInterpolation pushes the received states and SetInterpolatedState applies
 * the blend between two of them.
 */
using UnityEngine;
using UnityEngine.Networking;

public class CogMovementInterpolation : NetworkInterpolation<CogMovementState>
{
    [NotNull, SerializeField] private NavMeshMovement m_movement;
    [NotNull, SerializeField] private Animator m_animator;
    [NotNull, SerializeField] private Ragdoll m_ragdoll;
    [NotNull, SerializeField] private Health m_health;
    [NotNull, SerializeField] private Transform m_hips;

    private void FixedUpdate()
    {
        // Advances the base simulation once per physics step.
        StepSimulation();
    }
    
    protected override void SetInterpolatedState(in CogMovementState from, in CogMovementState to, float t)
    {
        var lerpState = from;
        // When the start state has no hip pose but the target does, the blend starts from the
        // current local hips rather than from a zero pose.
        if (lerpState.Hips.Orientation.IsZero() && !to.Hips.Orientation.IsZero())
            lerpState.Hips = QTransform.Local(m_hips);
        
        lerpState.InterpolateTo(to, t);
        
        transform.SetLocalRotationY(lerpState.Yaw);
        transform.position = lerpState.WorldPosition;

        // Hips are written only while the ragdoll is enabled.
        if (lerpState.Hips.Orientation.IsZero() == false && m_ragdoll.enabled)
        {
            m_hips.localPosition = lerpState.Hips.Position;
            m_hips.localRotation = lerpState.Hips.Orientation;
        }

        if (m_animator.isActiveAndEnabled)
        {
            m_animator.SetBool(AnimatorHash.Ladder, lerpState.Ladder);
        }

        // Animation speed comes from displacement per send interval, e.g. 0.5 m over a 0.1 s
        // interval gives 5 m/s.
        m_movement.UpdateAnimation((to.WorldPosition - from.WorldPosition) / SendInterval);
    }

    protected override void Simulate(out CogMovementState state)
    {
        state.Ladder = m_animator.isActiveAndEnabled && m_animator.GetBool(AnimatorHash.Ladder);
        state.Yaw = transform.localEulerAngles.y;
        state.WorldPosition = transform.position;
        // Default hips, with a zero orientation, mark a state with no ragdoll pose.
        state.Hips = m_ragdoll.enabled && !m_health.IsDead ? QTransform.Local(m_hips) : default;
    }

    protected override void WriteInterpolation(NetworkWriter writer)
    {
        m_serverCurrentState.Serialize(writer);
    }

    protected override void ReadInterpolation(NetworkMessage netMsg, bool interpolationEnd)
    {
        CogMovementState state = default;
        state.Deserialize(netMsg.reader);
        m_clientInterpolation.Push(state, interpolationEnd);
    }
}
