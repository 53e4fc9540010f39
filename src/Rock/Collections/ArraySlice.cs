/*
 * Describes part of an array as a start offset and element count, without copying; the indexer
 * returns a reference, so writes land in the array. Indices are relative to Offset and checked
 * against Count only, so index 0 is Array[Offset]. Its Enumerator walks from Offset up to Offset +
 * Count and is also used by ArrayReader and ArrayResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// A range of a live array (offset and count).
public readonly struct ArraySlice<T> : IReadOnlyList<T>
{
    public readonly T[] Array;
    public readonly int Offset;
    public readonly int Count;

    public ArraySlice(T[] array) : this(array, 0, array != null ? array.Length : 0) { }

    public ArraySlice(T[] array, int offset, int count)
    {
        Array = array;
        Offset = offset;
        Count = count;
    }

    public int Length => Count;
    public ref T this[int index]
    {
        get
        {
            // The unsigned compare also rejects negative indices, since they become large values.
            if ((uint)index >= (uint)Count) throw new IndexOutOfRangeException();
            return ref Array[Offset + index];
        }
    }
    T IReadOnlyList<T>.this[int index] => this[index];
    int IReadOnlyCollection<T>.Count => Count;

    public Span<T> Span => new Span<T>(Array, Offset, Count);
    /// <summary>
    /// Array.IndexOf returns an index into the whole array, so Offset is subtracted: offset 2,
    /// count 3 and an item at array index 3 give 1.
    /// </summary>
    public int IndexOf(T item) => Count == 0 ? -1 : System.Array.IndexOf(Array, item, Offset, Count) is var i && i >= 0 ? i - Offset : -1;
    public bool Contains(T item) => IndexOf(item) >= 0;
    public T[] ToArray() => Span.ToArray();

    public Enumerator GetEnumerator() => new Enumerator(Array, Offset, Count);
    IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public static implicit operator ArraySlice<T>(T[] array) => new ArraySlice<T>(array);

    public struct Enumerator : IEnumerator<T>, IEnumerable<T>
    {
        private readonly T[] m_array;
        private readonly int m_end;
        private int m_index;

        public Enumerator(ArrayReader<T> array, int offset, int count) : this(array.Source, offset, count) { }

        public Enumerator(T[] array, int offset, int count)
        {
            m_array = array;
            // Starts one before the first element, since MoveNext increments before Current is
            // read.
            m_index = offset - 1;
            m_end = offset + count;
        }

        public T Current => m_array[m_index];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++m_index < m_end;
        public void Reset() => throw new NotSupportedException();
        public void Dispose() { }
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => this;
        IEnumerator IEnumerable.GetEnumerator() => this;
    }
}
