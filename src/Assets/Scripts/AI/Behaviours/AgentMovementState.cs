using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Full state of <see cref="NavMeshMovement"/> that is interpolated across network.
/// </summary>
public struct AgentMovementState : INetworkSerializable
{
    /// <summary>
    /// Position and orientation of interpolated agent.
    /// </summary>
    public QTransform Transform;

    public void Serialize(NetworkWriter writer)
    {
        writer.WriteUInt32(QuaternionPack.Pack(Transform.Orientation));
        writer.WriteVector3(Transform.Position);
    }

    public void Deserialize(NetworkReader reader)
    {
        Transform.Orientation = QuaternionPack.Unpack(reader.ReadUInt32());
        Transform.Position = reader.ReadVector3();
    }
    
    public void InterpolateTo(AgentMovementState target, float t)
    {
        Transform.Orientation = Quaternion.Slerp(Transform.Orientation, target.Transform.Orientation, t);
        Transform.Position = Vector3.Lerp(Transform.Position, target.Transform.Position, t);
    }
}
