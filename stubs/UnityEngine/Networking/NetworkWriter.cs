// Stand-in for the Unity multiplayer HLAPI (UnityEngine.Networking.NetworkWriter, NetworkReader, NetworkExtensions):
// a real little-endian serializer with packed ints, halves, normalized values, strings and network ids.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Writes and reads little-endian fields much as Unity's multiplayer writer and reader do,
    /// except for packed integers. Here they are stored in 7-bit groups with 0x80 marking that more
    /// bytes follow. Unity keeps values up to 240 in one byte and marks longer forms by a first
    /// byte of 241 or more. For example, 300 becomes 0xAC 0x02 here but 241 then 60 in Unity, so
    /// packed values from this code and from Unity do not match.
    /// </summary>
    public class NetworkWriter : IDisposable
    {
        // Storage that a caller can keep between writers to reuse the buffer.
        public sealed class Data { internal byte[] m_Buffer; }

        readonly Data m_Data;
        int m_Position;

        public NetworkWriter() : this(64) { }
        /// <summary>
        /// The buffer's contents are ignored and only its length sizes a new internal array, so
        /// written bytes never land in the caller's buffer, unlike Unity's writer, which writes
        /// into the array it is given.
        /// </summary>
        public NetworkWriter(Span<byte> buffer) : this(buffer.Length) { }
        /// <summary>
        /// Here too only the buffer's length is used, to grow the caller's reusable Data, and the
        /// bytes go into Data's own array rather than into the given buffer.
        /// </summary>
        public NetworkWriter(Span<byte> buffer, ref Data data) { m_Data = data ??= new Data(); Reserve(buffer.Length); }
        NetworkWriter(int capacity) { m_Data = new Data(); Reserve(capacity); }

        public int Position { get => m_Position; set { Reserve(value); m_Position = value; } }
        public ReadOnlySpan<byte> WrittenData => new ReadOnlySpan<byte>(m_Data.m_Buffer, 0, m_Position);
        public byte[] ToArray() => WrittenData.ToArray();
        public void Dispose() => m_Position = 0;

        void Reserve(int size)
        {
            var buffer = m_Data.m_Buffer;
            if (buffer == null || buffer.Length < size)
                Array.Resize(ref m_Data.m_Buffer, Math.Max(size, Math.Max(64, (buffer?.Length ?? 0) * 2)));
        }

        Span<byte> Take(int count)
        {
            Reserve(m_Position + count);
            var span = new Span<byte>(m_Data.m_Buffer, m_Position, count);
            m_Position += count;
            return span;
        }

        void WriteBits(ulong value, int count)
        {
            var span = Take(count);
            for (int i = 0; i < count; i++) span[i] = (byte)(value >> (8 * i));
        }

        // Message header: payload size (ushort) and message type (short), the size is filled in by FinishMessage.
        public void StartMessage(short msgType) { m_Position = 0; WriteUInt16(0); WriteInt16(msgType); }
        public void FinishMessage()
        {
            int size = m_Position - 4;
            m_Data.m_Buffer[0] = (byte)size;
            m_Data.m_Buffer[1] = (byte)(size >> 8);
        }

        public void WriteByte(byte value) => Take(1)[0] = value;
        public void WriteSByte(sbyte value) => Take(1)[0] = (byte)value;
        public void WriteBool(bool value) => Take(1)[0] = value ? (byte)1 : (byte)0;
        public void WriteInt16(short value) => WriteBits((ushort)value, 2);
        public void WriteUInt16(ushort value) => WriteBits(value, 2);
        public void WriteInt32(int value) => WriteBits((uint)value, 4);
        public void WriteUInt32(uint value) => WriteBits(value, 4);
        public void WriteFloat(float value) => WriteBits((uint)BitConverter.SingleToInt32Bits(value), 4);
        public void WriteBytes(ReadOnlySpan<byte> bytes) => bytes.CopyTo(Take(bytes.Length));

        public void WritePackedUInt32(uint value) => WritePackedUInt64(value);
        public void WritePackedUInt64(ulong value)
        {
            for (; value >= 0x80; value >>= 7) WriteByte((byte)(value | 0x80));
            WriteByte((byte)value);
        }

        public void WriteVector2(Vector2 value) { WriteFloat(value.x); WriteFloat(value.y); }
        public void WriteVector3(Vector3 value) { WriteFloat(value.x); WriteFloat(value.y); WriteFloat(value.z); }
        public void WriteQuaternion(Quaternion value) { WriteFloat(value.x); WriteFloat(value.y); WriteFloat(value.z); WriteFloat(value.w); }

        public void Write(Vector3 value) => WriteVector3(value);
        public void Write(GameObject value) => this.WriteNetworkIdentity(value != null ? value.GetComponent<NetworkIdentity>() : null);
    }

    public class NetworkReader
    {
        readonly byte[] m_Buffer;
        readonly int m_Offset;
        readonly int m_Length;
        uint m_Position;

        public NetworkReader(byte[] buffer) : this(buffer, 0, buffer.Length) { }
        internal NetworkReader(byte[] buffer, int offset, int length) { m_Buffer = buffer; m_Offset = offset; m_Length = length; }

        public uint Position { get => m_Position; set => m_Position = value; }
        public int Length => m_Length;

        ReadOnlySpan<byte> Take(int count)
        {
            if (m_Position + count > m_Length)
                throw new IndexOutOfRangeException($"NetworkReader: reading {count} bytes at {m_Position} past the end ({m_Length})");
            var span = new ReadOnlySpan<byte>(m_Buffer, m_Offset + (int)m_Position, count);
            m_Position += (uint)count;
            return span;
        }

        ulong ReadBits(int count)
        {
            var span = Take(count);
            ulong value = 0;
            for (int i = 0; i < count; i++) value |= (ulong)span[i] << (8 * i);
            return value;
        }

        public byte ReadByte() => Take(1)[0];
        public sbyte ReadSByte() => (sbyte)Take(1)[0];
        public bool ReadBool() => Take(1)[0] != 0;
        public short ReadInt16() => (short)ReadBits(2);
        public ushort ReadUInt16() => (ushort)ReadBits(2);
        public int ReadInt32() => (int)ReadBits(4);
        public uint ReadUInt32() => (uint)ReadBits(4);
        public float ReadSingle() => BitConverter.Int32BitsToSingle((int)ReadBits(4));
        public byte[] ReadBytes(int count) => Take(count).ToArray();

        public uint ReadPackedUInt32() => (uint)ReadPackedUInt64();
        public ulong ReadPackedUInt64()
        {
            ulong value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = ReadByte();
                value |= (ulong)(b & 0x7F) << shift;
                if (b < 0x80) return value;
            }
        }

        public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public GameObject ReadGameObject() { var identity = this.ReadNetworkIdentity(); return identity != null ? identity.gameObject : null; }
    }

    public static class NetworkExtensions
    {
        public static void WriteString(this NetworkWriter writer, ReadOnlySpan<char> value)
        {
            var bytes = new byte[Encoding.UTF8.GetByteCount(value)];
            Encoding.UTF8.GetBytes(value, bytes);
            writer.WritePackedUInt32((uint)bytes.Length);
            writer.WriteBytes(bytes);
        }

        public static string ReadString(this NetworkReader reader) => Encoding.UTF8.GetString(reader.ReadBytes((int)reader.ReadPackedUInt32()));

        public static void WriteNetworkId(this NetworkWriter writer, NetworkInstanceId netId) => writer.WritePackedUInt32(netId.Value);
        public static NetworkInstanceId ReadNetworkId(this NetworkReader reader) => new NetworkInstanceId(reader.ReadPackedUInt32());

        // An object is sent as its netId (0 for none) and found again in the local object table.
        public static void WriteNetworkIdentity(this NetworkWriter writer, NetworkIdentity identity) => writer.WriteNetworkId(identity != null ? identity.netId : default);
        public static NetworkIdentity ReadNetworkIdentity(this NetworkReader reader)
        {
            var netId = reader.ReadNetworkId();
            if (netId.IsEmpty) return null;
            NetworkIdentity.TryFind(netId, out var identity);
            return identity;
        }

        // null is sent as 0, a value as value + 1.
        public static void WriteNullablePackedUInt(this NetworkWriter writer, uint? value) => writer.WritePackedUInt64(value.HasValue ? value.Value + 1UL : 0);
        public static uint? ReadNullablePackedUInt(this NetworkReader reader) { ulong value = reader.ReadPackedUInt64(); return value == 0 ? (uint?)null : (uint)(value - 1); }

        public static void WriteHalf(this NetworkWriter writer, float value) => writer.WriteUInt16(FloatToHalf(value));
        public static float ReadHalf(this NetworkReader reader) => HalfToFloat(reader.ReadUInt16());
        public static void WriteHalf2(this NetworkWriter writer, Vector2 value) { writer.WriteHalf(value.x); writer.WriteHalf(value.y); }
        public static Vector2 ReadHalf2(this NetworkReader reader) => new Vector2(reader.ReadHalf(), reader.ReadHalf());
        public static void WriteHalf3(this NetworkWriter writer, Vector3 value) { writer.WriteHalf(value.x); writer.WriteHalf(value.y); writer.WriteHalf(value.z); }
        public static Vector3 ReadHalf3(this NetworkReader reader) => new Vector3(reader.ReadHalf(), reader.ReadHalf(), reader.ReadHalf());
        public static void WriteHalf4(this NetworkWriter writer, Color value) { writer.WriteHalf(value.r); writer.WriteHalf(value.g); writer.WriteHalf(value.b); writer.WriteHalf(value.a); }
        public static Color ReadHalf4(this NetworkReader reader) => new Color(reader.ReadHalf(), reader.ReadHalf(), reader.ReadHalf(), reader.ReadHalf());

        // Values in 0..1 as 8 or 16 bits, angles in degrees as 16 bits of a full turn.
        public static void WriteUNorm8(this NetworkWriter writer, float value) => writer.WriteByte((byte)Math.Round(Clamp01(value) * byte.MaxValue));
        public static float ReadUNorm8(this NetworkReader reader) => reader.ReadByte() / (float)byte.MaxValue;
        public static void WriteUNorm16(this NetworkWriter writer, float value) => writer.WriteUInt16((ushort)Math.Round(Clamp01(value) * ushort.MaxValue));
        public static float ReadUNorm16(this NetworkReader reader) => reader.ReadUInt16() / (float)ushort.MaxValue;
        public static void WriteAngle16(this NetworkWriter writer, float degrees)
        {
            double turn = degrees / 360.0;
            writer.WriteUInt16((ushort)((int)Math.Round((turn - Math.Floor(turn)) * 65536) & 0xFFFF));
        }
        public static float ReadAngle16(this NetworkReader reader) => reader.ReadUInt16() * (360f / 65536f);

        static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

        static ushort FloatToHalf(float value)
        {
            uint bits = (uint)BitConverter.SingleToInt32Bits(value);
            uint sign = (bits >> 16) & 0x8000, mantissa = bits & 0x7FFFFF;
            int exponent = (int)((bits >> 23) & 0xFF);
            if (exponent == 0xFF) return (ushort)(sign | 0x7C00 | (mantissa != 0 ? 0x200u : 0));
            exponent -= 112;
            if (exponent >= 31) return (ushort)(sign | 0x7C00);
            if (exponent <= 0)
            {
                if (exponent < -10) return (ushort)sign;
                mantissa |= 0x800000;
                int shift = 14 - exponent;
                return (ushort)(sign | ((mantissa + (1u << (shift - 1))) >> shift));
            }
            return (ushort)(sign | (((uint)exponent << 10) | (mantissa >> 13)) + ((mantissa >> 12) & 1));
        }

        static float HalfToFloat(ushort half)
        {
            int sign = (half & 0x8000) << 16, exponent = (half >> 10) & 0x1F, mantissa = half & 0x3FF;
            if (exponent == 0) return (sign != 0 ? -1f : 1f) * mantissa * 5.96046448e-8f;
            if (exponent == 31) return BitConverter.Int32BitsToSingle(sign | 0x7F800000 | (mantissa << 13));
            return BitConverter.Int32BitsToSingle(sign | ((exponent + 112) << 23) | (mantissa << 13));
        }
    }
}
