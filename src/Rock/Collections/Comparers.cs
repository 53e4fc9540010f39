using System;

/// <summary>Equality of enum values (dictionary keys) without boxing.</summary>
public sealed class EnumComparer<T> : IEqualityComparer<T> where T : struct, Enum
{
    public static readonly EnumComparer<T> Default = new EnumComparer<T>();

    public bool Equals(T x, T y) => EqualityComparer<T>.Default.Equals(x, y);
    public int GetHashCode(T value) => EqualityComparer<T>.Default.GetHashCode(value);
}

/// <summary>Order of values by their own comparison.</summary>
public sealed class ComparableComparer<T> : IComparer<T> where T : IComparable<T>
{
    public static readonly ComparableComparer<T> Instance = new ComparableComparer<T>();

    public int Compare(T x, T y) => x.CompareTo(y);
}
