using System;
using UnityEngine.Networking;

/// <summary>The game's values on the network: asset and scene ids, small bit fields, array lengths.</summary>
public static partial class NetworkReaderWriterExtensions
{
    public static void WriteGuid(this NetworkWriter writer, GUID guid)
    {
        writer.WriteUInt32(guid.Value0);
        writer.WriteUInt32(guid.Value1);
        writer.WriteUInt32(guid.Value2);
        writer.WriteUInt32(guid.Value3);
    }

    public static GUID ReadGuid(this NetworkReader reader) => new GUID(reader.ReadUInt32(), reader.ReadUInt32(), reader.ReadUInt32(), reader.ReadUInt32());

    /// <summary>Writes the lowest bytes of the buffer: the given count, or as many as its written bits need.</summary>
    public static void WriteBitField(this NetworkWriter writer, SmallBitFieldBuffer buffer, int byteCount = -1)
    {
        if (byteCount < 0)
            byteCount = (buffer.Position + 7) / 8;
        for (int i = 0; i < byteCount; i++)
            writer.WriteByte((byte)(buffer.BitField.Bits >> (8 * i)));
    }

    public static SmallBitFieldBuffer ReadBitField(this NetworkReader reader, int byteCount)
    {
        ulong bits = 0;
        for (int i = 0; i < byteCount; i++)
            bits |= (ulong)reader.ReadByte() << (8 * i);
        return new SmallBitFieldBuffer(bits);
    }

    /// <summary>The bits that are sent: all of them in a full state (nothing is written), else the given ones.</summary>
    public static BitField8 WriteBits8(this NetworkWriter writer, BitField8 bits, bool fullState)
    {
        if (fullState)
            return BitField8.Full;
        writer.WriteByte(bits.Bits);
        return bits;
    }

    public static BitField8 ReadBits8(this NetworkReader reader, bool fullState) => fullState ? BitField8.Full : new BitField8(reader.ReadByte());

    public static BitField16 WriteBits16(this NetworkWriter writer, BitField16 bits, bool fullState)
    {
        if (fullState)
            return BitField16.Full;
        writer.WriteUInt16(bits.Bits);
        return bits;
    }

    public static BitField16 ReadBits16(this NetworkReader reader, bool fullState) => fullState ? BitField16.Full : new BitField16(reader.ReadUInt16());

    /// <summary>Writes the array's length, at most maxLength; returns the count of elements to write.</summary>
    public static int WriteLength<T>(this NetworkWriter writer, T[] array, int maxLength)
    {
        int length = Math.Min(array != null ? array.Length : 0, maxLength);
        writer.WritePackedUInt32((uint)length);
        return length;
    }

    /// <summary>Reads a length and sizes the array to it, keeping its elements or making new ones.</summary>
    public static int ReadLength<T>(this NetworkReader reader, ref T[] array, bool keepElements)
    {
        int length = (int)reader.ReadPackedUInt32();
        if (!keepElements || array == null)
            array = new T[length];
        else if (array.Length != length)
            Array.Resize(ref array, length);
        return length;
    }
}
