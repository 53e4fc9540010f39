using System;

// Set of values of an enum kept as a bit mask: bit N stands for the enum value N.
[Serializable]
public struct EnumMask<T> : IEquatable<EnumMask<T>> where T : struct, Enum
{
    public uint Mask;

    public EnumMask(uint mask) { Mask = mask; }

    private static uint Bit(T value) => 1u << (int)Convert.ToInt64(value);

    public bool IsSet(T value) => (Mask & Bit(value)) != 0;

    public bool Equals(EnumMask<T> other) => Mask == other.Mask;
    public override bool Equals(object obj) => obj is EnumMask<T> other && Equals(other);
    public override int GetHashCode() => (int)Mask;
}
