/*
 * Walks every island state exactly once, starting at a given index and wrapping past the end; an
 * empty list yields nothing. As a struct that returns itself from GetEnumerator, each foreach
 * works on its own copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public struct IslandStateIterator : IEnumerator<IslandState>, IEnumerator, IDisposable, IEnumerable<IslandState>, IEnumerable
{
	private ArrayReader<IslandState> m_states;

	private int m_offset;

	private int m_index;

	/// <summary>
	/// Example: with 4 states and start index 2, the states come out in the order 2, 3, 0, 1.
	/// </summary>
	public IslandState Current => m_states[(m_index + m_offset) % m_states.Count];

	object IEnumerator.Current => Current;

	public IslandStateIterator(ArrayReader<IslandState> states, int startIndex)
	{
		m_states = states;
		m_offset = startIndex;
		m_index = -1;
	}

	public bool MoveNext()
	{
		m_index++;
		return m_index < m_states.Count;
	}

	void IEnumerator.Reset()
	{
		m_index = -1;
	}

	void IDisposable.Dispose()
	{
	}

	public IslandStateIterator GetEnumerator()
	{
		return this;
	}

	IEnumerator<IslandState> IEnumerable<IslandState>.GetEnumerator()
	{
		return GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
