using System;

// Packs small values into up to 64 bits, written and then read back in the same order (network headers).
public struct SmallBitFieldBuffer
{
    public BitField64 BitField;
    private int m_position;

    public SmallBitFieldBuffer(ulong bits)
    {
        BitField = new BitField64(bits);
        m_position = 0;
    }

    public int Position => m_position;

    public void Write(bool value) => Write(value ? 1u : 0u, 1);
    public void Write(int value, int bitCount) => Write(unchecked((uint)value), bitCount);

    public void Write(uint value, int bitCount)
    {
        ulong mask = bitCount == 64 ? ulong.MaxValue : (1ul << bitCount) - 1;
        BitField.Bits = BitField.Bits & ~(mask << m_position) | ((ulong)value & mask) << m_position;
        m_position += bitCount;
    }

    // Like Write, but the value must fit in the bits.
    public void WriteChecked(int value, int bitCount)
    {
        if (value < 0 || bitCount < 31 && value >= 1 << bitCount) throw new ArgumentOutOfRangeException(nameof(value), $"{value} does not fit in {bitCount} bits");
        Write(value, bitCount);
    }

    // Writes a value of [0, 1] with the given precision.
    public void WriteUNorm(float value, int bitCount)
    {
        uint max = (1u << bitCount) - 1;
        Write((uint)Math.Round(Math.Min(Math.Max(value, 0f), 1f) * max), bitCount);
    }

    public bool Read() => Read(1) != 0;

    public int Read(int bitCount)
    {
        ulong mask = bitCount == 64 ? ulong.MaxValue : (1ul << bitCount) - 1;
        int value = unchecked((int)((BitField.Bits >> m_position) & mask));
        m_position += bitCount;
        return value;
    }

    public float ReadUNorm(int bitCount) => (uint)Read(bitCount) / (float)((1u << bitCount) - 1);
}
