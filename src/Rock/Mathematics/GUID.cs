/*
 * A 128-bit id held as four unsigned integers, read from and written as exactly 32 hexadecimal
 * digits, with Value0 giving the first eight. Equality compares all four fields, and ordering
 * compares them from Value0 to Value3, which matches the ordinal order of the lowercase strings
 * ToString writes.
 */
using System;
using System.Globalization;

// 128-bit id of an asset or scene object, written as 32 hexadecimal digits (as Unity writes asset GUIDs).
[Serializable]
public partial struct GUID : IEquatable<GUID>, IComparable<GUID>
{
    public static readonly GUID Empty = default;

    public uint Value0;
    public uint Value1;
    public uint Value2;
    public uint Value3;

    public GUID(uint value0, uint value1, uint value2, uint value3)
    {
        Value0 = value0;
        Value1 = value1;
        Value2 = value2;
        Value3 = value3;
    }

    public bool IsZero => (Value0 | Value1 | Value2 | Value3) == 0;
    public bool IsValid => !IsZero;

    /// <summary>
    /// Null or empty text gives Empty, while any other text that TryParse rejects throws.
    /// </summary>
    public static GUID Parse(string text) => string.IsNullOrEmpty(text) ? Empty : TryParse(text, out var guid) ? guid : throw new FormatException($"'{text}' is not a GUID of 32 hexadecimal digits");

    public static bool TryParse(string text, out GUID guid)
    {
        guid = default;
        if (text == null) return false;
        var span = text.AsSpan();
        // AllowHexSpecifier takes the digits alone, without sign, whitespace or a 0x prefix, so
        // each 8-character chunk must be all hexadecimal digits.
        return span.Length == 32
            && uint.TryParse(span.Slice(0, 8).ToString(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out guid.Value0)
            && uint.TryParse(span.Slice(8, 8).ToString(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out guid.Value1)
            && uint.TryParse(span.Slice(16, 8).ToString(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out guid.Value2)
            && uint.TryParse(span.Slice(24, 8).ToString(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out guid.Value3);
    }

    /// <summary>
    /// Goes through the 32-digit text, which the N format reads as digits without hyphens.
    /// </summary>
    public static explicit operator Guid(GUID guid) => Guid.ParseExact(guid.ToString(), "N");

    public static bool operator ==(GUID a, GUID b) => a.Equals(b);
    public static bool operator !=(GUID a, GUID b) => !a.Equals(b);

    public bool Equals(GUID other) => Value0 == other.Value0 && Value1 == other.Value1 && Value2 == other.Value2 && Value3 == other.Value3;
    public override bool Equals(object obj) => obj is GUID other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Value0, Value1, Value2, Value3);

    public int CompareTo(GUID other)
    {
        int result = Value0.CompareTo(other.Value0);
        if (result == 0) result = Value1.CompareTo(other.Value1);
        if (result == 0) result = Value2.CompareTo(other.Value2);
        return result != 0 ? result : Value3.CompareTo(other.Value3);
    }

    /// <summary>
    /// Each field is padded to 8 lowercase digits, so the text is always 32 characters long and
    /// TryParse reads it back; Value0 = 0x1A writes 0000001a.
    /// </summary>
    public override string ToString() => $"{Value0:x8}{Value1:x8}{Value2:x8}{Value3:x8}";
}
