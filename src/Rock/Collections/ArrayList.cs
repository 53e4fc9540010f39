/*
 * A growable list kept as a struct: Data holds the storage and Count the number of used slots. A
 * copy shares the Data array but keeps its own Count, so changes made through a copy are not seen
 * by the original. Capacity grows through ArrayHelper.EnsureCapacity, which doubles it. Indexing,
 * spans, searching, sorting and enumeration cover only the first Count slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// List kept in a value: the array and the count of used elements (pass it by ref to change it).
public struct ArrayList<T> : IReadOnlyList<T>, IClearable
{
    public T[] Data;
    public int Count;

    public ArrayList(int capacity)
    {
        // A capacity of zero or less uses the shared empty array; the first Add then replaces it
        // with a 4-element array.
        Data = capacity > 0 ? new T[capacity] : EmptyArray<T>.Value;
        Count = 0;
    }

    public static ArrayList<T> Empty => new ArrayList<T>(0);

    public int Length => Count;
    /// <summary>
    /// Returns a ref, so elements, including struct fields, can be changed in place. The index is
    /// checked against Count, not Data.Length, so slots past Count cannot be reached.
    /// </summary>
    public ref T this[int index]
    {
        get
        {
            if ((uint)index >= (uint)Count) throw new ArgumentOutOfRangeException(nameof(index));
            return ref Data[index];
        }
    }
    T IReadOnlyList<T>.this[int index] => this[index];
    int IReadOnlyCollection<T>.Count => Count;

    public readonly Span<T> AsSpan() => new Span<T>(Data, 0, Count);
    public readonly ReadOnlySpan<T> AsReadOnlySpan() => new ReadOnlySpan<T>(Data, 0, Count);

    public void Add(T item)
    {
        ArrayHelper.EnsureCapacity(ref Data, Count + 1);
        Data[Count++] = item;
    }

    /// <summary>
    /// The generic constraint lets a struct enumerator be passed without boxing.
    /// </summary>
    public void AddRange<TEnumerator>(TEnumerator items) where TEnumerator : IEnumerator<T>
    {
        while (items.MoveNext()) Add(items.Current);
    }

    public void RemoveAt(int index) => RemoveAt(index, 1);

    public void RemoveAt(int index, int count)
    {
        // Shifts the tail left by count, then clears the vacated slots at the end. For example,
        // Count 5 with RemoveAt(1,2) copies 2 elements from index 3 to 1, sets Count to 3, and
        // clears slots 3 and 4.
        Array.Copy(Data, index + count, Data, index, Count - index - count);
        Count -= count;
        Array.Clear(Data, Count, count);
    }

    public void Clear()
    {
        // Clears the used slots so they keep no references; the Data array is kept for reuse.
        if (Count > 0) Array.Clear(Data, 0, Count);
        Count = 0;
    }

    public readonly int IndexOf(T item) => Count == 0 ? -1 : Array.IndexOf(Data, item, 0, Count);
    public readonly bool Contains(T item) => IndexOf(item) >= 0;
    public void Sort(IComparer<T> comparer = null) => Array.Sort(Data, 0, Count, comparer);

    public readonly ArrayReverseEnumerator<T> ReverseReader() => new ArrayReverseEnumerator<T>(Data, Count);
    public readonly ArraySlice<T>.Enumerator GetEnumerator() => new ArraySlice<T>.Enumerator(Data, 0, Count);
    readonly IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
    readonly IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// The slice shares the list's Data array rather than copying it.
    /// </summary>
    public static implicit operator ArraySlice<T>(ArrayList<T> list) => new ArraySlice<T>(list.Data, 0, list.Count);

    public override readonly string ToString() => $"{typeof(T).Name}[{Count}]";
}

// Enumerates a list backwards (last element first).
public struct ArrayReverseEnumerator<T> : IEnumerator<T>, IEnumerable<T>
{
    private readonly IList<T> m_list;
    private int m_index;

    public ArrayReverseEnumerator(IList<T> list) : this(list, list != null ? list.Count : 0) { }

    public ArrayReverseEnumerator(IList<T> list, int count)
    {
        m_list = list;
        // The index starts one past the last element, and MoveNext decrements before Current is
        // read. For example, count 3 yields indexes 2, 1, 0.
        m_index = count;
    }

    public T Current => m_list[m_index];
    object IEnumerator.Current => Current;
    public bool MoveNext() => --m_index >= 0;
    public void Reset() => throw new NotSupportedException();
    public void Dispose() { }

    /// <summary>
    /// Returns a copy of the current state, so a fresh value enumerates from the end each time.
    /// </summary>
    public ArrayReverseEnumerator<T> GetEnumerator() => this;
    IEnumerator<T> IEnumerable<T>.GetEnumerator() => this;
    IEnumerator IEnumerable.GetEnumerator() => this;
}
