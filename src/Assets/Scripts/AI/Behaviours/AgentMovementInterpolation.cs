using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Component responsible for updating position of <see cref="NavMeshMovement"/> components.
/// <para>It does interpolation on remote peers to be smooth.</para>
/// </summary>
public class AgentMovementInterpolation : NetworkInterpolation<AgentMovementState>
{
    /// <summary>
    /// Object data will be read from, and applied to.
    /// </summary>
    [SerializeField, NotNull]
    private NavMeshMovement m_movement;
    /// <summary>
    /// <see cref="Transform"/> that will move. Can match <see cref="m_movement"/>.<see cref="NavMeshMovement.Transform"/>.
    /// </summary>
    [SerializeField, NotNull]
    private Transform m_root;
    /// <summary>
    /// Optional rotation root
    /// </summary>
    [SerializeField, Tooltip("Optional rotation root")]
    private Transform m_rotationRoot;

    private void FixedUpdate()
    {
        StepSimulation();
    }

    protected override void SetInterpolatedState(in AgentMovementState from, in AgentMovementState to, float t)
    {
        var interpolated = from;
        if (interpolated.Transform.Orientation.IsZero() && !to.Transform.Orientation.IsZero())
        {
            interpolated.Transform = Load();
        }
        interpolated.InterpolateTo(to, t);
        Apply(interpolated.Transform);
        m_movement.UpdateAnimation(
            (to.Transform.Position - from.Transform.Position) / SendInterval
        );
    }

    protected override void Simulate(out AgentMovementState state)
    {
        state.Transform = Load();
    }

    protected override void WriteInterpolation(NetworkWriter writer)
    {
        m_serverCurrentState.Serialize(writer);
    }

    protected override void ReadInterpolation(NetworkMessage netMsg, bool interpolationEnd)
    {
        var interpolation = new AgentMovementState();
        interpolation.Deserialize(netMsg.reader);
        m_clientInterpolation.Push(interpolation, interpolationEnd);
    }

    private QTransform Load()
    {
        QTransform result;

        result.Position = m_root.position;
        result.Orientation = 
            m_rotationRoot 
                ? m_rotationRoot.rotation 
                : m_root.rotation;
        
        return result;
    }

    private void Apply(in QTransform transform)
    {
        if (m_rotationRoot)
        {
            m_root.position = transform.Position;
            m_rotationRoot.rotation = transform.Orientation;
        }
        else
        {
            
            var copy = transform;
            copy.AssignTo(m_root);
        }
    }
}
