using System;
using System.Collections.Generic;

/// <summary>Items with the indices they depend on, resolved so that each item comes after its dependencies.</summary>
public class DependencyGraph
{
	private readonly List<int> m_itemStart;
	private readonly List<int> m_dependencies;

	private int Count => m_itemStart.Count;

	public DependencyGraph(int itemCapacity, int dependencyCapacity)
	{
		m_itemStart = new List<int>(itemCapacity);
		m_dependencies = new List<int>(dependencyCapacity);
	}

	/// <summary>Adds an item, the dependencies added next are its own</summary>
	public void AddItem()
	{
		m_itemStart.Add(m_dependencies.Count);
	}

	public void AddDependency(int itemIndex)
	{
		m_dependencies.Add(itemIndex);
	}

	/// <summary>Sorts the dependencies of each item by index, so they are resolved in index order</summary>
	public void SortDependencies()
	{
		for (int i = 0; i < Count; i++)
		{
			m_dependencies.Sort(m_itemStart[i], GetEnd(i) - m_itemStart[i], null);
		}
	}

	/// <summary>The item indices in resolved order; the positions of the items whose cyclic dependency was dropped go to brokenItems.</summary>
	public int[] Resolve(List<int> brokenItems)
	{
		var result = new List<int>(Count);
		var state = new byte[Count]; // 0 not visited, 1 being visited, 2 resolved
		var broken = new bool[Count];
		for (int i = 0; i < Count; i++)
		{
			Visit(i, state, broken, result);
		}

		brokenItems.Clear();
		for (int i = 0; i < result.Count; i++)
		{
			if (broken[result[i]])
				brokenItems.Add(i);
		}
		return result.ToArray();
	}

	private void Visit(int item, byte[] state, bool[] broken, List<int> result)
	{
		if (state[item] != 0)
			return;

		state[item] = 1;
		for (int i = m_itemStart[item]; i < GetEnd(item); i++)
		{
			int dependency = m_dependencies[i];
			if (state[dependency] == 1)
				broken[item] = true;
			else
				Visit(dependency, state, broken, result);
		}
		state[item] = 2;
		result.Add(item);
	}

	private int GetEnd(int item) => item + 1 < Count ? m_itemStart[item + 1] : m_dependencies.Count;
}
