/*
 * Filters a thread list down to the threads whose OwnerNodeIndex equals the given node index,
 * yielding them in list order. The struct is both the enumerable and its enumerator, so a foreach
 * over it needs no allocation.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// AiThread children enumerator that returns values in the order they were spawned, and only child threads
/// owned by a specific node.
/// </summary>
public struct AiThreadEnumerator
    : IEnumerable<AiThread>
    , IEnumerator<AiThread>
{
    private readonly int m_ownerNodeIndex;
    private List<AiThread>.Enumerator m_enumerator;

    public AiThread Current => m_enumerator.Current;
    object IEnumerator.Current => m_enumerator.Current;

    public AiThreadEnumerator(ListReader<AiThread> threadList, int ownerNodeIndex)
    {
        m_enumerator = threadList.GetEnumerator();
        m_ownerNodeIndex = ownerNodeIndex;
    }

    public bool MoveNext()
    {
        // Skips threads owned by other nodes; returns false once the underlying list is exhausted.
        while (m_enumerator.MoveNext())
        {
            if (m_enumerator.Current.OwnerNodeIndex == m_ownerNodeIndex)
            {
                return true;
            }
        }

        return false;
    }

    public void Reset()
    {
        ((IEnumerator)m_enumerator).Reset();
    }

    void System.IDisposable.Dispose()
    {
        m_enumerator.Dispose();
    }

    /// <summary>
    /// Returns a copy, so advancing that copy leaves this instance's position unchanged.
    /// </summary>
    public AiThreadEnumerator GetEnumerator() => this;
    IEnumerator<AiThread> IEnumerable<AiThread>.GetEnumerator() => GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
