using System;
using System.Collections.Generic;

[Serializable]
public struct Pair<T1, T2>
{
    public T1 Item1;
    public T2 Item2;

    public Pair(T1 item1, T2 item2)
    {
        Item1 = item1;
        Item2 = item2;
    }
}

[Serializable]
public struct Triple<T1, T2, T3>
{
    public T1 Item1;
    public T2 Item2;
    public T3 Item3;

    public Triple(T1 item1, T2 item2, T3 item3)
    {
        Item1 = item1;
        Item2 = item2;
        Item3 = item3;
    }
}

// Comparer made from a comparison function.
public class FunctorComparer<T> : IComparer<T>
{
    private readonly Comparison<T> m_comparison;

    public FunctorComparer(Comparison<T> comparison) { m_comparison = comparison; }

    public int Compare(T x, T y) => m_comparison(x, y);
}

// Test of an element (a filter passed by value, without allocation).
public interface IPredicate<in T>
{
    bool Test(T value);
}

// An element with its weight for a weighted random choice.
public interface IWeightedElement
{
    float Weight { get; }
}

// Weight of a value for a weighted random choice (zero: not to be chosen).
public interface IWeightedPredicate<in T>
{
    float GetWeight(T value);
}

// Wrapper letting JsonUtility (which does not take top-level arrays) write and read an array.
[Serializable]
public class SerializableArray<T>
{
    public T[] Data;

    public SerializableArray(T[] data) { Data = data; }
}
