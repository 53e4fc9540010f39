using System;
using System.Runtime.InteropServices;

public static class ArrayUtility
{
    // A one-element span over the referenced value (a single field read as a list), without copying.
    public static ReadOnlySpan<T> CreateReadOnlySpan<T>(ref T item) => MemoryMarshal.CreateReadOnlySpan(ref item, 1);
}
