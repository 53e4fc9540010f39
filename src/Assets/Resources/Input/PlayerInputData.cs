using UnityEngine;
using UnityEngine.Networking;

// Stores all input from client to SetLocalPosition and then sends it to server
// Has to be a struct for the network to accept it
[System.Serializable]
public struct PlayerInputData : INetworkPlayerInput<PlayerInputData>, INetworkSerializable {
    // Used to calculate HasMove for movement as it's usually automatically set based on length of
    // the movement vector which we skip to save memory and bandwidth
    private const float m_moveThreshold = 0.5f;

    // If true the player will send PitchYaw for server to set as the rotation
    public bool UseRotation;

    public Vector2 PitchYaw;
    public byte Move;
    public bool Jump;
    public bool Sprint;
    public bool Crouch;
    public bool HasMove;

    public bool Fire;
    public bool AltFire;
    public bool Reload;
    public bool NextAmmo;
    public bool PrevAmmo;

    public Vector2 Movement {
        get => HasMove ? UnpackMoveDir(Move) : default;
        set {
            HasMove = value.sqrMagnitude > m_moveThreshold * m_moveThreshold;
            Move = HasMove ? PackMoveDir(value) : (byte)0;
        }
    }

    public void Serialize(NetworkWriter writer) {
        var flags = new SmallBitFieldBuffer();
        flags.Write(Jump);
        flags.Write(Sprint);
        flags.Write(Crouch);
        flags.Write(HasMove);
        flags.Write(Fire);
        flags.Write(AltFire);
        flags.Write((int)PackReload(Reload, NextAmmo, PrevAmmo), 2);
        writer.WriteByte((byte)flags.BitField.Bits);

        if (HasMove) {
            writer.WriteByte(Move);
        }

        writer.WriteAngle16(PitchYaw.x);
        writer.WriteAngle16(PitchYaw.y);
    }

    public void Deserialize(NetworkReader reader) {
        UseRotation = true;

        var flags = new SmallBitFieldBuffer(reader.ReadByte());
        Jump = flags.Read();
        Sprint = flags.Read();
        Crouch = flags.Read();
        HasMove = flags.Read();
        Fire = flags.Read();
        AltFire = flags.Read();
        UnpackReload((byte)flags.Read(2), out Reload, out NextAmmo, out PrevAmmo);

        if (HasMove) {
            Move = reader.ReadByte();
        }

        PitchYaw.x = reader.ReadAngle16();
        PitchYaw.y = reader.ReadAngle16();
    }

    public void SerializeDiff(PlayerInputData baseInput, NetworkWriter writer) => Serialize(writer);
    public void DeserializeDiff(PlayerInputData baseInput, NetworkReader reader) => Deserialize(reader);

    private static byte PackMoveDir(Vector2 moveDir) => (byte) Mathf.RoundToInt(MathUtil.Wrap(Vector2.SignedAngle(Vector2.up, moveDir.normalized) / 360, 1) * 255);
    private static Vector2 UnpackMoveDir(byte packedValue) => Vector2.up.Rotate((packedValue / 255f) * 360);

    private static byte PackReload(bool reload, bool next, bool prev) {
        if (reload) {
            return 1;
        }
        if (next) {
            return 2;
        }
        if (prev) {
            return 3;
        }
        return 0;
    }

    private static void UnpackReload(byte value, out bool reload, out bool next, out bool prev) {
        reload = false;
        next = false;
        prev = false;

        switch (value) {
            case 1: {
                reload = true;
                break;
            }
            case 2: {
                next = true;
                break;
            }
            case 3: {
                prev = true;
                break;
            }
        }
    }
}
