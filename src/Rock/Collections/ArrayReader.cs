/*
 * Wraps an array without copying it: callers can read, search and enumerate but not assign
 * elements, while the owner keeps writing the array and each reader sees the changes. A null array
 * counts as empty for length, search and enumeration, and enumeration reuses the ArraySlice
 * enumerator over zero to Length.
 */
using System.Collections;

namespace System.Collections.Generic
{
    // Read-only view of a live array: writes to the array show through it.
    public readonly struct ArrayReader<T> : IReadOnlyList<T>
    {
        public static readonly ArrayReader<T> Empty = new ArrayReader<T>(EmptyArray<T>.Value);

        private readonly T[] m_array;

        public ArrayReader(T[] array) { m_array = array; }

        internal T[] Source => m_array;

        public int Length => m_array != null ? m_array.Length : 0;
        public int Count => Length;
        public bool IsNull => m_array == null;
        public T this[int index] => m_array[index];
        public T this[uint index] => m_array[index];
        /// <summary>
        /// A null array gives an empty span.
        /// </summary>
        public ReadOnlySpan<T> AsSpan() => m_array;

        // A reader of an array of a derived type (arrays of reference types are covariant).
        public static ArrayReader<T> CreateFrom<TSource>(ArrayReader<TSource> source) where TSource : T => new ArrayReader<T>((T[])(object)source.Source);

        public int IndexOf(T item, int startIndex = 0) => m_array != null ? Array.IndexOf(m_array, item, startIndex) : -1;
        public int FindIndex(Predicate<T> match) => m_array != null ? Array.FindIndex(m_array, match) : -1;
        public bool Contains(T item) => IndexOf(item) >= 0;
        /// <summary>
        /// Copies, so the caller may change the result; when empty it gives the shared empty array
        /// instead of allocating.
        /// </summary>
        public T[] ToArray() => Length == 0 ? EmptyArray<T>.Value : (T[])m_array.Clone();

        /// <summary>
        /// Length is 0 for a null array, so MoveNext fails at once and the array is never read.
        /// </summary>
        public ArraySlice<T>.Enumerator GetEnumerator() => new ArraySlice<T>.Enumerator(m_array, 0, Length);
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator ArrayReader<T>(T[] array) => new ArrayReader<T>(array);
        public static implicit operator ReadOnlySpan<T>(ArrayReader<T> reader) => reader.m_array;

        public override string ToString() => $"{typeof(T).Name}[{Length}]";
    }
}
