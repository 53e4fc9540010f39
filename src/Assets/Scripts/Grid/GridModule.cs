/*
 * Walks the active child objects of a grid container's transform that carry a GridModule
 * component. It is a struct that serves as both the enumerable and its enumerator. MoveNext skips
 * children that are inactive or lack the component. Current looks the component up again at the
 * stored child index, so changing the container's children between MoveNext and Current can return
 * a different object.
 */
namespace Dorvoria
{
using System.Linq;
using UnityEngine.UIElements;
using UI = global::UI;

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

public struct GridModuleIterator : IEnumerator<GridModule>, IEnumerable<GridModule>
{
    private GridContainer m_container;
    private int m_childIndex;

    public GridModule Current
    {
        get { return m_container.transform.GetChild(m_childIndex).GetComponent<GridModule>(); }
    }

    object IEnumerator.Current
    {
        get { return Current; }
    }

    private GridModule[] DebugValues => this.ToArray();

    public GridModuleIterator(GridContainer container)
    {
        m_container = container;
        // Starts one before the first child so the first MoveNext examines index 0.
        m_childIndex = -1;
    }

    public bool MoveNext()
    {
        m_childIndex++;
        while (m_childIndex < m_container.transform.childCount)
        {
            Transform child = m_container.transform.GetChild(m_childIndex);
            if (child.gameObject.activeSelf && child.GetComponent<GridModule>() != null)
            {
                return true;
            }
            m_childIndex++;
        }
        return false;
    }

    public GridModuleIterator GetEnumerator()
    {
        // Returns a copy of this struct, so a foreach over it advances the copy and leaves this
        // value's index unchanged.
        return this;
    }

    void IDisposable.Dispose()
    {
    }

    void IEnumerator.Reset()
    {
        m_childIndex = -1;
    }

    IEnumerator<GridModule> IEnumerable<GridModule>.GetEnumerator()
    {
        return GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

}
