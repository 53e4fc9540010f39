/*
 * This struct enumerator walks every module of each drillship grid in grid-index order by chaining
 * each grid's HashSet enumerator. GetEnumerator returns the struct itself by value, so foreach
 * uses it directly. Reset is not supported.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public struct DrillshipModuleIterator : IEnumerator<GridModule>, IEnumerable<GridModule>
{
    private Drillship m_drillship;
    private int m_gridIndex;
    private HashSet<GridModule>.Enumerator m_moduleIterator;

    object IEnumerator.Current => Current;

    public GridModule Current => m_moduleIterator.Current;

    public DrillshipModuleIterator(Drillship drillship)
    {
        m_drillship = drillship;
        m_gridIndex = -1;
        m_moduleIterator = default;
    }

    public bool MoveNext()
    {
        // A grid index of -1 means no grid enumerator exists yet. Whenever the current grid is
        // exhausted, the loop moves to the next one, which skips empty grids. It returns false
        // once the index passes GridCount.
        while (m_gridIndex == -1 || !m_moduleIterator.MoveNext())
        {
            m_gridIndex += 1;
            if (m_gridIndex < m_drillship.GridCount)
            {
                m_moduleIterator = m_drillship.GetGrid(m_gridIndex).Modules.GetEnumerator();
            }
            else
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// This returns a copy, so iterating it leaves the original's position unchanged.
    /// </summary>
    public DrillshipModuleIterator GetEnumerator() => this;

    void IDisposable.Dispose() { }

    void IEnumerator.Reset()
    {
        throw new NotSupportedException();
    }

    IEnumerator<GridModule> IEnumerable<GridModule>.GetEnumerator() => GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
