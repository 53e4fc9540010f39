using System;
using System.Collections;
using System.Collections.Generic;

// The first 'Count' elements of a shared buffer (a non-alloc query result); disposing clears them.
public readonly struct ArrayResult<T> : IReadOnlyList<T>, IDisposable
{
    public readonly T[] Data;
    public readonly int Count;

    public ArrayResult(T[] array, int count)
    {
        Data = array;
        Count = count;
    }

    int IReadOnlyCollection<T>.Count => Count;
    public T this[int index] => (uint)index < (uint)Count ? Data[index] : throw new ArgumentOutOfRangeException(nameof(index));

    public ArraySlice<T>.Enumerator GetEnumerator() => new ArraySlice<T>.Enumerator(Data, 0, Count);
    IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose()
    {
        if (Count > 0) Array.Clear(Data, 0, Count);
    }
}
