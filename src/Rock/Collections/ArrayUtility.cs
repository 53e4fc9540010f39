using System;
using System.Runtime.InteropServices;

public static class ArrayUtility
{
    /// <summary>A span of one element over the variable (a single item seen as a list).</summary>
    public static ReadOnlySpan<T> CreateReadOnlySpan<T>(ref T item) => MemoryMarshal.CreateReadOnlySpan(ref item, 1);
}
