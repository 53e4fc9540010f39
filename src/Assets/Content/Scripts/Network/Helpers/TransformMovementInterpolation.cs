/*
 * Network-syncs a transform's position, rotation or both through the NetworkInterpolation base,
 * with FixedUpdate driving the base's StepSimulation. Simulate samples the transform, and
 * WriteInterpolation sends the server's current state. ReadInterpolation pushes received states
 * into the client buffer, and SetInterpolatedState blends two states and applies them. Both flags
 * must match on sender and receiver, because they alone decide which fields are written and read.
 * Rotation travels as a 32-bit value packed by QuaternionPack.
 */
using UnityEngine;
using UnityEngine.Networking;

public class TransformMovementInterpolation : NetworkInterpolation<TransformMovementState>
{
    [SerializeField]
    private bool m_interpolatesPosition;

    [SerializeField]
    private bool m_interpolatesRotation;

    [Validate("Currently this component will not interpolate anything as both interpolation settings are set to false")]
    protected bool InterpolatesSomething => m_interpolatesPosition || m_interpolatesRotation;

    private void FixedUpdate()
    {
        StepSimulation();
    }

    protected override void SetInterpolatedState(in TransformMovementState from, in TransformMovementState to, float t)
    {
        // Starting from 'from' leaves any disabled channel at its from value, which Apply then
        // ignores anyway.
        TransformMovementState state = from;

        if (m_interpolatesRotation)
        {
            if (QuaternionPack.Unpack(state.Rotation) == default(Quaternion))
                Debug.LogWarning("Default rotation came into set interpolatedState. That should not happen.");
        }

        if (m_interpolatesPosition)
        {
            // t is the blend factor: 0 gives from, 1 gives to, and 0.25 places the position a
            // quarter of the way along.
            state.Position = Vector3.Lerp(state.Position, to.Position, t);
        }

        if (m_interpolatesRotation)
        {
            // The state stores only the packed form, so the rotation is unpacked, slerped and
            // packed again.
            state.Rotation = QuaternionPack.Pack(
                Quaternion.Slerp(
                    QuaternionPack.Unpack(state.Rotation),
                    QuaternionPack.Unpack(to.Rotation),
                    t));
        }

        Apply(in state);
    }

    protected override void Simulate(out TransformMovementState state)
    {
        // Channels whose flag is off keep their default values in the sampled state.
        state = new TransformMovementState();

        if (m_interpolatesPosition)
        {
            state.Position = transform.position;
        }

        if (m_interpolatesRotation)
        {
            state.Rotation = QuaternionPack.Pack(transform.rotation);
        }
    }

    protected override void ReadInterpolation(NetworkMessage netMsg, bool interpolationEnd)
    {
        // Fields must be read in the order WriteInterpolation writes them, position before
        // rotation, each only when its flag is set.
        TransformMovementState state = default;
        NetworkReader reader = netMsg.reader;

        if (m_interpolatesPosition)
        {
            state.Position = reader.ReadVector3();
        }

        if (m_interpolatesRotation)
        {
            state.Rotation = reader.ReadUInt32();
        }

        m_clientInterpolation.Push(state, interpolationEnd);
    }

    protected override void WriteInterpolation(NetworkWriter writer)
    {
        if (m_interpolatesPosition)
        {
            writer.WriteVector3(m_serverCurrentState.Position);
        }

        if (m_interpolatesRotation)
        {
            writer.WriteUInt32(m_serverCurrentState.Rotation);
        }
    }

    /// <summary>
    /// Only enabled channels are written to the transform, so disabled ones are left as they are.
    /// </summary>
    private void Apply(in TransformMovementState state)
    {
        if (m_interpolatesPosition)
        {
            transform.position = state.Position;
        }

        if (m_interpolatesRotation)
        {
            transform.rotation = QuaternionPack.Unpack(state.Rotation);
        }
    }
}
