using System;
using System.Collections.Generic;

// Equality of enum values by their bits, without boxing them (dictionary keys).
public sealed class EnumComparer<T> : IEqualityComparer<T> where T : unmanaged, Enum
{
    public static readonly EnumComparer<T> Default = new EnumComparer<T>();

    public bool Equals(T x, T y) => x.ToUInt64() == y.ToUInt64();
    public int GetHashCode(T value) => value.ToUInt64().GetHashCode();
}

// Order of values by their own CompareTo, without boxing them.
public sealed class ComparableComparer<T> : IComparer<T> where T : IComparable<T>
{
    public static readonly ComparableComparer<T> Instance = new ComparableComparer<T>();

    public int Compare(T x, T y) => x.CompareTo(y);
}
