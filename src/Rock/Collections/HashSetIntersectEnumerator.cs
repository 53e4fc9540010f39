using System.Collections;
using System.Collections.Generic;

// Enumerates the items of a set that are also in a second one (all of them when the second set is not given).
public struct HashSetIntersectEnumerator<T> : IEnumerator<T>
{
    private HashSet<T>.Enumerator m_enumerator;
    private readonly HashSetReader<T> m_filter;

    public HashSetIntersectEnumerator(HashSetReader<T> source, HashSetReader<T> filter)
    {
        m_enumerator = source.GetEnumerator();
        m_filter = filter;
    }

    public T Current => m_enumerator.Current;
    object IEnumerator.Current => Current;

    public bool MoveNext()
    {
        while (m_enumerator.MoveNext())
            if (m_filter.IsNull || m_filter.Contains(m_enumerator.Current)) return true;
        return false;
    }

    public void Reset() => throw new System.NotSupportedException();
    public void Dispose() => m_enumerator.Dispose();

    public HashSetIntersectEnumerator<T> GetEnumerator() => this;
}

public static partial class CollectionExtensions
{
    public static HashSetIntersectEnumerator<T> Intersect<T>(this HashSetReader<T> source, HashSetReader<T> filter) => new HashSetIntersectEnumerator<T>(source, filter);
}
