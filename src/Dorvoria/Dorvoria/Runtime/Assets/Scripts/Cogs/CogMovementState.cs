/*
 * A network snapshot of a cog's movement, packed compactly and blended between snapshots. A zero
 * hip orientation means no ragdoll pose is present. In that case Serialize skips the hip data, and
 * InterpolateTo switches the hips at the midpoint instead of blending them.
 */
using UnityEngine;
using UnityEngine.Networking;

public struct CogMovementState : INetworkSerializable
{
    public Vector3 WorldPosition;
    public bool Ladder;
    public float Yaw;
    public QTransform Hips;

    public void Serialize(NetworkWriter writer)
    {
        bool hasRagdoll = Hips.Orientation.IsZero() == false;
        
        writer.WriteVector3(WorldPosition);
        // Yaw is wrapped into 0 to 360 and stored as a fraction in one byte, e.g. -90 becomes 270,
        // then 0.75.
        writer.WriteUNorm8(Mathf.Repeat(Yaw, 360f) / 360f);

        // The bit order must match Deserialize: Ladder first, then hasRagdoll.
        var bitField = new SmallBitFieldBuffer();
        bitField.Write(Ladder);
        bitField.Write(hasRagdoll);
        
        writer.WriteByte((byte) bitField.BitField.Bits);

        if (hasRagdoll)
        {
            // The hip position is sent at half precision.
            writer.WriteUInt32(QuaternionPack.Pack(Hips.Orientation));
            writer.WriteHalf(Hips.Position.x);
            writer.WriteHalf(Hips.Position.y);
            writer.WriteHalf(Hips.Position.z);
        }
    }

    public void Deserialize(NetworkReader reader)
    {
        WorldPosition = reader.ReadVector3();
        Yaw = reader.ReadUNorm8() * 360f;
        var bitField = new SmallBitFieldBuffer(reader.ReadByte());
        Ladder = bitField.Read();
        bool hasRagdoll = bitField.Read();
        if (hasRagdoll)
        {
            Hips.Orientation = QuaternionPack.Unpack(reader.ReadUInt32());
            Hips.Position.x = reader.ReadHalf();
            Hips.Position.y = reader.ReadHalf();
            Hips.Position.z = reader.ReadHalf();
        }
        else
        {
            // Clears the hips so no stale pose survives a snapshot without one.
            Hips = default;
        }
    }

    public void InterpolateTo(CogMovementState target, float t)
    {
        WorldPosition = Vector3.Lerp(WorldPosition, target.WorldPosition, t);
        // LerpAngle takes the shorter way round, e.g. from 350 to 10 it passes through 0.
        Yaw = Mathf.LerpAngle(Yaw, target.Yaw, t);
        // Booleans cannot blend, so they switch at the halfway point.
        Ladder = t < 0.5f ? Ladder : target.Ladder;

        if (Hips.Orientation.IsZero() == false && target.Hips.Orientation.IsZero() == false)
        {
            Hips.Orientation = Quaternion.Slerp(Hips.Orientation, target.Hips.Orientation, t);
            Hips.Position = Vector3.Lerp(Hips.Position, target.Hips.Position, t);
        }
        else
        {
            Hips = t < 0.5f ? Hips : target.Hips;
        }
    }
}
