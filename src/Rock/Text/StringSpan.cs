/*
 * Lets a slice of a string stand in for a substring: an offset and count into the held string,
 * with equality and hashing computed over just those characters, so a span and a string with the
 * same text compare equal. Substring narrows the range relative to the current span, and ToString
 * allocates only when the range is not the whole string.
 */
using System;

namespace Rock.Text
{
    // A range of a string (a page id, a section id...) without allocating a substring.
    // Compares by its characters, so it can key a dictionary or a set.
    public readonly struct StringSpan : IEquatable<StringSpan>
    {
        public static readonly StringSpan Empty = new StringSpan(string.Empty);

        public readonly string String;
        public readonly int Offset;
        public readonly int Count;

        /// <summary>
        /// A null string gives a zero-length span, which Span and ToString turn into empty results
        /// without reading the null.
        /// </summary>
        public StringSpan(string text) : this(text, 0, text != null ? text.Length : 0) { }

        public StringSpan(string text, int offset, int count)
        {
            String = text;
            Offset = offset;
            Count = count;
        }

        public bool IsEmpty => Count == 0;
        public ReadOnlySpan<char> Span => Count == 0 ? ReadOnlySpan<char>.Empty : String.AsSpan(Offset, Count);

        public StringSpan Substring(int start, int count)
        {
            // Bounds are checked against this span's Count, not the whole string: for
            // "page/section" at offset 5, count 7, Substring(0, 4) yields "sect".
            if (start < 0 || count < 0 || start + count > Count) throw new ArgumentOutOfRangeException(nameof(count));
            return new StringSpan(String, Offset + start, count);
        }

        public int IndexOf(char value) => Span.IndexOf(value);

        public bool Equals(StringSpan other) => Span.SequenceEqual(other.Span);
        public override bool Equals(object obj) => obj is StringSpan other && Equals(other) || obj is string text && Equals(new StringSpan(text));

        public override int GetHashCode()
        {
            int hash = 17;
            // Hashes only the characters in the range, so spans that Equals calls equal hash
            // alike, whatever their offsets.
            for (int i = 0; i < Count; i++) hash = hash * 31 + String[Offset + i];
            return hash;
        }

        public override string ToString() => Count == 0 ? string.Empty : Offset == 0 && Count == String.Length ? String : String.Substring(Offset, Count);

        public static implicit operator StringSpan(string text) => new StringSpan(text);
        public static bool operator ==(StringSpan a, StringSpan b) => a.Equals(b);
        public static bool operator !=(StringSpan a, StringSpan b) => !a.Equals(b);
    }
}
