using System;
using System.Collections.Generic;

// The first 'Count' elements of a shared buffer (a non-alloc query result); disposing clears them.
public readonly struct ArrayResult<T> : IDisposable
{
    public readonly T[] Data;
    public readonly int Count;

    public ArrayResult(T[] array, int count)
    {
        Data = array;
        Count = count;
    }

    public ArraySlice<T>.Enumerator GetEnumerator() => new ArraySlice<T>.Enumerator(Data, 0, Count);

    public void Dispose()
    {
        if (Count > 0) Array.Clear(Data, 0, Count);
    }
}
