/*
 * Packs fixed-size sets of boolean flags into unsigned integer fields, with flag i stored as bit
 * i, so the structs are copied, compared and hashed as plain numbers. The 8, 16, 32 and 64 flag
 * types use one integer and shift directly; the 128 and 256 flag types split the index into a word
 * chosen by index >> 6 and a bit inside it. IBitField lets generic code work with BitField128, and
 * BitUtil counts its set bits.
 */
using System;

// 8 flags in one byte.
[Serializable]
public struct BitField8 : IEquatable<BitField8>
{
    public static readonly BitField8 Full = new BitField8(byte.MaxValue);

    public byte Bits;

    public BitField8(byte bits) { Bits = bits; }

    public bool GetBit(int index) => (Bits & (byte)(1u << index)) != 0;

    public bool Equals(BitField8 other) => Bits == other.Bits;
    public override bool Equals(object obj) => obj is BitField8 other && Equals(other);
    public override int GetHashCode() => Bits.GetHashCode();

    public static BitField8 operator |(BitField8 a, BitField8 b) => new BitField8((byte)(a.Bits | b.Bits));
}

// 16 flags in one ushort.
[Serializable]
public struct BitField16 : IEquatable<BitField16>
{
    /// <summary>
    /// Lowest returns all bits for a count of this or more instead of shifting; count 3 gives (1
    /// &lt;&lt; 3) - 1 = 7, bits 0 to 2.
    /// </summary>
    public const int BitCount = 16;
    public static readonly BitField16 Empty = default;
    public static readonly BitField16 Full = new BitField16(ushort.MaxValue);

    public ushort Bits;

    public BitField16(ushort bits) { Bits = bits; }

    // The lowest 'count' bits set.
    public static BitField16 Lowest(int count) => new BitField16(count >= BitCount ? ushort.MaxValue : (ushort)((1u << count) - 1));

    public bool IsEmpty => Bits == 0;

    public bool GetBit(int index) => (Bits & (ushort)(1u << index)) != 0;
    public void SetBit(int index) => Bits |= (ushort)(1u << index);
    /// <summary>
    /// Complements the single-bit mask so every other bit is kept; the cast back to ushort drops
    /// the upper bits of the uint complement.
    /// </summary>
    public void ClearBit(int index) => Bits &= (ushort)~(1u << index);

    public bool Equals(BitField16 other) => Bits == other.Bits;
    public override bool Equals(object obj) => obj is BitField16 other && Equals(other);
    public override int GetHashCode() => Bits.GetHashCode();

    public static BitField16 operator &(BitField16 a, BitField16 b) => new BitField16((ushort)(a.Bits & b.Bits));
    public static BitField16 operator |(BitField16 a, BitField16 b) => new BitField16((ushort)(a.Bits | b.Bits));
    public static BitField16 operator ~(BitField16 a) => new BitField16((ushort)~a.Bits);
}

// 32 flags in one uint.
[Serializable]
public struct BitField32 : IEquatable<BitField32>
{
    public static readonly BitField32 Full = new BitField32(uint.MaxValue);

    public uint Bits;

    public BitField32(uint bits) { Bits = bits; }

    public bool GetBit(int index) => (Bits & (uint)(1u << index)) != 0;

    public bool Equals(BitField32 other) => Bits == other.Bits;
    public override bool Equals(object obj) => obj is BitField32 other && Equals(other);
    public override int GetHashCode() => Bits.GetHashCode();
}

// 64 flags in one ulong.
[Serializable]
public struct BitField64 : IEquatable<BitField64>
{
    /// <summary>
    /// Lowest returns all bits for a count of this or more because C# masks a 64-bit shift count to
    /// six bits, so 1ul &lt;&lt; 64 would equal 1 and the minus one would give no bits.
    /// </summary>
    public const int BitCount = 64;
    public static readonly BitField64 Empty = default;
    public static readonly BitField64 Full = new BitField64(ulong.MaxValue);

    public ulong Bits;

    public BitField64(ulong bits) { Bits = bits; }

    // The lowest 'count' bits set.
    public static BitField64 Lowest(int count) => new BitField64(count >= BitCount ? ulong.MaxValue : (ulong)((1ul << count) - 1));

    public bool IsEmpty => Bits == 0;
    public bool IsFull => Bits == ulong.MaxValue;
    public bool this[int index] { get => GetBit(index); set => SetBit(index, value); }

    public bool GetBit(int index) => (Bits & (ulong)(1ul << index)) != 0;
    public void SetBit(int index) => Bits |= (ulong)(1ul << index);
    public void ClearBit(int index) => Bits &= (ulong)~(1ul << index);
    public void SetBit(int index, bool value) { if (value) SetBit(index); else ClearBit(index); }

    public bool Equals(BitField64 other) => Bits == other.Bits;
    public override bool Equals(object obj) => obj is BitField64 other && Equals(other);
    public override int GetHashCode() => Bits.GetHashCode();
}

// 128 flags in 2 ulongs.
[Serializable]
public struct BitField128 : IBitField<BitField128>, IEquatable<BitField128>
{
    public const int BitCount = 128;
    /// <summary>
    /// A property, so each access builds a new value through Lowest's loop of 128 SetBit calls.
    /// </summary>
    public static BitField128 Full => Lowest(BitCount);

    public ulong Bits0;
    public ulong Bits1;

    /// <summary>
    /// Sets bits one at a time, stopping at count or at BitCount, so a count above 128 is clamped
    /// and zero or negative gives no bits.
    /// </summary>
    public static BitField128 Lowest(int count)
    {
        var result = default(BitField128);
        for (int i = 0; i < count && i < BitCount; i++) result.SetBit(i);
        return result;
    }

    public int Length => BitCount;
    public int CountBitsSet => BitUtil.PopCount(Bits0) + BitUtil.PopCount(Bits1);

    private ulong GetWord(int index)
    {
        // Each word holds 64 bits, so index >> 6 picks the word; a negative index or one of 128 or
        // more falls to default and throws.
        switch (index >> 6)
        {
            case 0: return Bits0;
            case 1: return Bits1;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
    }

    private void SetWord(int index, ulong value)
    {
        switch (index >> 6)
        {
            case 0: Bits0 = value; break;
            case 1: Bits1 = value; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
    }

    /// <summary>
    /// The shift uses only the low six bits of index, which is the bit's position inside its word:
    /// index 70 reads bit 6 of Bits1.
    /// </summary>
    public bool GetBit(int index) => (GetWord(index) & (1ul << index)) != 0;
    /// <summary>
    /// Reads the word, sets the bit and writes the word back, because the word is chosen by index
    /// and cannot be addressed as a field directly.
    /// </summary>
    public void SetBit(int index) => SetWord(index, GetWord(index) | 1ul << index);

    public bool Equals(BitField128 other) => Bits0 == other.Bits0 && Bits1 == other.Bits1;
    public override bool Equals(object obj) => obj is BitField128 other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Bits0, Bits1);
}

// 256 flags in 4 ulongs.
[Serializable]
public struct BitField256 : IEquatable<BitField256>
{
    public ulong Bits0;
    public ulong Bits1;
    public ulong Bits2;
    public ulong Bits3;

    private ulong GetWord(int index)
    {
        // Same layout as BitField128 with four words: index 200 gives 200 >> 6 = 3, so Bits3, at
        // bit 200 & 63 = 8.
        switch (index >> 6)
        {
            case 0: return Bits0;
            case 1: return Bits1;
            case 2: return Bits2;
            case 3: return Bits3;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
    }

    private void SetWord(int index, ulong value)
    {
        switch (index >> 6)
        {
            case 0: Bits0 = value; break;
            case 1: Bits1 = value; break;
            case 2: Bits2 = value; break;
            case 3: Bits3 = value; break;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
    }

    public bool GetBit(int index) => (GetWord(index) & (1ul << index)) != 0;
    public void SetBit(int index) => SetWord(index, GetWord(index) | 1ul << index);
    public void ClearBit(int index) => SetWord(index, GetWord(index) & ~(1ul << index));

    public bool Equals(BitField256 other) => Bits0 == other.Bits0 && Bits1 == other.Bits1 && Bits2 == other.Bits2 && Bits3 == other.Bits3;
    public override bool Equals(object obj) => obj is BitField256 other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Bits0, Bits1, Bits2, Bits3);
}

// Flags that generic code can test and set (see MathUtil.GetBit/SetBit).
public interface IBitField<T> where T : struct
{
    /// <summary>
    /// Number of flags the value can hold, the upper bound for indices passed to GetBit and SetBit;
    /// for BitField128 it is 128.
    /// </summary>
    int Length { get; }
    bool GetBit(int index);
    void SetBit(int index);
}

internal static class BitUtil
{
    /// <summary>
    /// Clearing the lowest set bit with bits &amp; (bits - 1) on each pass makes the loop run once
    /// per set bit: 0b1010 takes two passes.
    /// </summary>
    public static int PopCount(ulong bits)
    {
        int count = 0;
        for (; bits != 0; bits &= bits - 1) count++;
        return count;
    }
}
