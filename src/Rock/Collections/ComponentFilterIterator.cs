/*
 * Walks the object array once, yielding for each GameObject, or for each Component's own object, a
 * component of type T found on it; other entries, destroyed objects and objects without a T are
 * skipped. GetEnumerator and Any work on a copy of the struct, so Any does not advance the
 * instance it is called on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

// Enumerates the components of type T found on the given game objects or on the objects of the given components.
public struct ComponentFilterIterator<T> : IEnumerator<T>, IEnumerable<T> where T : Component
{
    private readonly Object[] m_objects;
    private int m_index;
    private T m_current;

    public ComponentFilterIterator(Object[] objects)
    {
        m_objects = objects;
        m_index = -1;
        m_current = null;
    }

    public T Current => m_current;
    object IEnumerator.Current => m_current;

    public bool MoveNext()
    {
        while (m_objects != null && ++m_index < m_objects.Length)
            if (TryGet(m_objects[m_index], out m_current)) return true;
        m_current = null;
        return false;
    }

    private static bool TryGet(Object obj, out T component)
    {
        component = null;
        // The != null tests use the engine's equality, which also treats destroyed objects as
        // null.
        return obj is GameObject gameObject ? gameObject != null && gameObject.TryGetComponent(out component) : obj is Component owner && owner != null && owner.TryGetComponent(out component);
    }

    public void Reset()
    {
        m_index = -1;
        m_current = null;
    }

    public void Dispose() { }

    public bool Any() => GetEnumerator().MoveNext();

    public ComponentFilterIterator<T> GetEnumerator() => this;
    IEnumerator<T> IEnumerable<T>.GetEnumerator() => this;
    IEnumerator IEnumerable.GetEnumerator() => this;
}
