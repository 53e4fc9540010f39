/*
 * Holds one player's movement snapshot, packs it into a compact network form and blends two
 * snapshots for smooth playback. Serialize and Deserialize must handle the fields in the same
 * order: a flag byte, then stamina, vertical speed, pitch and yaw, local position, input velocity,
 * parent, and forced velocity only when it is present. InterpolateTo switches the booleans at the
 * halfway point and lerps the numeric fields. When the two snapshots have different parents, it
 * blends the position in world space.
 */
using Rock;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Networking;

public struct PlayerMovementState : INetworkSerializable
{
    public bool IsSprinting;
    public bool IsCrouching;
    public bool InAir;
    public bool Sliding;
    public bool OnLadder;
    public float Stamina;
    public float VerticalSpeed;

    public Vector2 PitchYaw;
    public Vector3 LocalPosition;
    public Vector3 ForcedVelocity;
    public Vector2 InputVelocity;

    public NetworkIdentity Parent;
    public void Serialize(NetworkWriter writer)
    {
        // Forced velocity is sent only when it is nonzero. Its presence travels as a flag in the
        // same byte, so a zero vector adds no payload.
        bool hasForcedVelocity = ForcedVelocity != Vector3.zero;
        var buffer = new SmallBitFieldBuffer();
        buffer.Write(IsSprinting);
        buffer.Write(IsCrouching);
        buffer.Write(InAir);
        buffer.Write(Sliding);
        buffer.Write(OnLadder);
        buffer.Write(hasForcedVelocity);
        // The six flags go out as one byte, so Deserialize must read them back in exactly this
        // order.
        writer.WriteByte((byte)buffer.BitField.Bits);

        // Stamina and vertical speed are quantized to save bytes, so receivers see approximate
        // values.
        writer.WriteUNorm8(Stamina);
        writer.WriteHalf(VerticalSpeed);

        // Pitch and yaw are each packed as 16-bit angles rather than full floats.
        writer.WriteAngle16(PitchYaw.x);
        writer.WriteAngle16(PitchYaw.y);

        writer.WriteVector3(LocalPosition);
        writer.WriteHalf(InputVelocity.x);
        writer.WriteHalf(InputVelocity.y);
        writer.WriteNetworkIdentity(Parent);
        if (hasForcedVelocity)
        {
            writer.WriteVector3(ForcedVelocity);
        }
    }

    public void Deserialize(NetworkReader reader)
    {
        var buffer = new SmallBitFieldBuffer(reader.ReadByte());
        IsSprinting = buffer.Read();
        IsCrouching = buffer.Read();
        InAir = buffer.Read();
        Sliding = buffer.Read();
        OnLadder = buffer.Read();
        // This is the last flag read, which matches the sixth flag written in Serialize.
        bool hasForcedVelocity = buffer.Read();

        Stamina = reader.ReadUNorm8();
        VerticalSpeed = reader.ReadHalf();

        PitchYaw.x = reader.ReadAngle16();
        PitchYaw.y = reader.ReadAngle16();

        LocalPosition = reader.ReadVector3();
        InputVelocity.x = reader.ReadHalf();
        InputVelocity.y = reader.ReadHalf();
        Parent = reader.ReadNetworkIdentity();

        // When the flag is clear, ForcedVelocity keeps whatever value this struct already held.
        if (hasForcedVelocity)
        {
            ForcedVelocity = reader.ReadVector3();
        }
    }

    public void InterpolateTo(in PlayerMovementState targetState, float t)
    {
        // The booleans cannot be blended, so they snap at the midpoint: t = 0.4 keeps the current
        // value, and t = 0.5 takes the target's.
        IsSprinting = t < 0.5f ? IsSprinting : targetState.IsSprinting;
        IsCrouching = t < 0.5f ? IsCrouching : targetState.IsCrouching;
        InAir = t < 0.5f ? InAir : targetState.InAir;
        Sliding = t < 0.5f ? Sliding : targetState.Sliding;
        OnLadder = t < 0.5f ? OnLadder : targetState.OnLadder;

        Stamina = MathUtil.Lerp(Stamina, targetState.Stamina, t);
        VerticalSpeed = MathUtil.Lerp(VerticalSpeed, targetState.VerticalSpeed, t);
        // LerpAngle takes the short way around, so blending 350 toward 10 passes through 0 instead
        // of 180.
        PitchYaw.x = Mathf.LerpAngle(PitchYaw.x, targetState.PitchYaw.x, t);
        PitchYaw.y = Mathf.LerpAngle(PitchYaw.y, targetState.PitchYaw.y, t);

        // Lerping two zero vectors yields zero, so this check only skips that work.
        if (ForcedVelocity != Vector3.zero || targetState.ForcedVelocity != Vector3.zero)
        {
            ForcedVelocity = Vector3.Lerp(ForcedVelocity, targetState.ForcedVelocity, t);
        }
        InputVelocity = Vector2.Lerp(InputVelocity, targetState.InputVelocity, t);

        // With a shared parent, both local positions are in the same space and can be lerped
        // directly.
        if (Parent == targetState.Parent)
        {
            LocalPosition = Vector3.Lerp(LocalPosition, targetState.LocalPosition, t);
        }
        else
        {
            // With different parents, each position is converted to world space (a null parent
            // means it is already world space), blended, and then re-expressed under whichever
            // parent wins.
            var p = Parent != null ? Parent.transform.TransformPoint(LocalPosition) : LocalPosition;
            var q = targetState.Parent != null ?
                    targetState.Parent.transform.TransformPoint(targetState.LocalPosition) :
                    targetState.LocalPosition;
            p = Vector3.Lerp(p, q, t);

            // The parent switches at the same t = 0.5 threshold as the boolean flags.
            Parent = t < 0.5f ? Parent : targetState.Parent;
            LocalPosition = Parent != null ? Parent.transform.InverseTransformPoint(p) : p;
        }
    }
}
