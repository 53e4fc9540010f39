/*
 * Keeps one taken flag per id; Allocate takes the lowest cleared flag and Deallocate clears it, so
 * freed ids are reused first.
 */
using System;

// Hands out the lowest free ids from 0; the capacity doubles when all are taken.
public class IdPool
{
    private bool[] m_allocated;

    public IdPool(int capacity)
    {
        m_allocated = new bool[Math.Max(capacity, 1)];
    }

    public int Capacity => m_allocated.Length;

    public int Allocate()
    {
        int id = Array.IndexOf(m_allocated, false);
        if (id < 0)
        {
            id = m_allocated.Length;
            Array.Resize(ref m_allocated, m_allocated.Length * 2);
        }
        m_allocated[id] = true;
        return id;
    }

    /// <summary>
    /// The unsigned cast makes negative ids huge, so one compare rejects them and ids past the end.
    /// </summary>
    public bool IsAllocated(int id) => (uint)id < (uint)m_allocated.Length && m_allocated[id];

    public bool Deallocate(int id)
    {
        if (!IsAllocated(id)) return false;
        m_allocated[id] = false;
        return true;
    }
}
