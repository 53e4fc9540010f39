/*
 * A struct enumerator over a Drillship's grids by index, from 0 to GridCount-1, fetching each grid
 * through GetGrid. It is its own enumerable, and GetEnumerator returns a copy, so foreach iterates
 * that copy from its current index.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public struct GridIterator : IEnumerator<GridContainer>, IEnumerator, IDisposable, IEnumerable<GridContainer>, IEnumerable
{
	public readonly Drillship Drillship;

	private int m_index;

	public GridContainer Current => Drillship.GetGrid(m_index);

	object IEnumerator.Current => Current;

	public GridIterator(Drillship drillship)
	{
		Drillship = drillship;
		// Starting at -1 makes the first MoveNext land on index 0. GridCount is read again on
		// every step.
		m_index = -1;
	}

	public bool MoveNext()
	{
		return ++m_index < Drillship.GridCount;
	}

	void IEnumerator.Reset()
	{
	}

	void IDisposable.Dispose()
	{
	}

	public GridIterator GetEnumerator()
	{
		return this;
	}

	IEnumerator<GridContainer> IEnumerable<GridContainer>.GetEnumerator()
	{
		return GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
