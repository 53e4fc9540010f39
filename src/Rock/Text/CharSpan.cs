/*
 * Wraps a slice of a char array without copying. Equality against other spans or strings compares
 * the sliced characters, and the hash is computed over the same characters. Number parsing goes
 * through a temporary string in the invariant culture.
 */
using System;

// A range of a char array (the console parses command lines into these without allocating strings).
// Compares by its characters, so it can key a dictionary.
public readonly struct CharSpan : IEquatable<CharSpan>
{
    public readonly char[] Array;
    public readonly int Index;
    public readonly int Length;

    /// <summary>
    /// A null array gives an empty span of length 0.
    /// </summary>
    public CharSpan(char[] array) : this(array, 0, array != null ? array.Length : 0) { }

    public CharSpan(char[] array, int index, int length)
    {
        Array = array;
        Index = index;
        Length = length;
    }

    /// <summary>
    /// The unsigned cast rejects negative and too-large indices in one test: -1 becomes 4294967295,
    /// which is never below Length.
    /// </summary>
    public char this[int index] => (uint)index < (uint)Length ? Array[Index + index] : throw new IndexOutOfRangeException();
    public ReadOnlySpan<char> Span => new ReadOnlySpan<char>(Array, Index, Length);

    public CharSpan Substring(int start, int length)
    {
        // The result is offset from this span's Index, so a substring of a substring still indexes
        // the original array.
        if (start < 0 || length < 0 || start + length > Length) throw new ArgumentOutOfRangeException(nameof(length));
        return new CharSpan(Array, Index + start, length);
    }

    /// <summary>
    /// The invariant culture makes "1.5" parse the same under any system locale.
    /// </summary>
    public bool TryParseInt32(out int value) => int.TryParse(ToString(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value);
    public bool TryParseFloat(out float value) => float.TryParse(ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);

    public bool Equals(CharSpan other) => Span.SequenceEqual(other.Span);
    public bool Equals(string other) => other != null && Span.SequenceEqual(other.AsSpan());
    /// <summary>
    /// Both a boxed CharSpan and a string with the same characters count as equal.
    /// </summary>
    public override bool Equals(object obj) => obj is CharSpan other && Equals(other) || obj is string text && Equals(text);

    public override int GetHashCode()
    {
        int hash = 17;
        // The hash starts at 17 and multiplies by 31 for each char, so an empty span hashes to 17.
        for (int i = 0; i < Length; i++) hash = hash * 31 + Array[Index + i];
        return hash;
    }

    public override string ToString() => Length == 0 ? string.Empty : new string(Array, Index, Length);

    public static bool operator ==(CharSpan a, string b) => a.Equals(b);
    public static bool operator !=(CharSpan a, string b) => !a.Equals(b);
    public static bool operator ==(string a, CharSpan b) => b.Equals(a);
    public static bool operator !=(string a, CharSpan b) => !b.Equals(a);
}
