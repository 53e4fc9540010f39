/*
 * Read-only list view that pairs an AI node with its variable descriptions. It creates
 * BrainVariable values on access and looks variables up by id.
 */
using System.Collections;
using System.Collections.Generic;

public readonly struct BrainVariableCollection : IReadOnlyList<BrainVariable>
{
	public readonly AiNode Node;
	public readonly ArrayReader<AiNodeReflection.Variable> Descriptions;

	public int Count => Descriptions.Count;

	public BrainVariable this[int index] => new BrainVariable(Node, Descriptions[index]);

	public BrainVariableCollection(AiNode node, ArrayReader<AiNodeReflection.Variable> descriptions)
	{
		Node = node;
		Descriptions = descriptions;
	}

	public bool TryGetIndex(string variableId, out int index)
	{
		// Searches from the end, so with duplicate ids the last match wins. On a miss, index
		// finishes at -1 and false is returned.
		index = Descriptions.Count - 1;
		while (index >= 0)
		{
			if (Descriptions[index].Id == variableId)
				return true;

			--index;
		}
		return false;
	}

	public bool TryGet(string variableId, out BrainVariable variable)
	{
		// Same backward search as TryGetIndex, so duplicate ids resolve to the same entry in both
		// methods.
		for (int i = Descriptions.Count - 1; i >= 0; --i)
		{
			var description = Descriptions[i];
			if (description.Id == variableId)
			{
				variable = new BrainVariable(Node, description);
				return true;
			}
		}

		// On a miss, the out value is the default struct.
		variable = default(BrainVariable);
		return false;
	}

	public Enumerator GetEnumerator() => new Enumerator(Node, Descriptions);
	IEnumerator<BrainVariable> IEnumerable<BrainVariable>.GetEnumerator() => GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	public struct Enumerator : IEnumerator<BrainVariable>
	{
		private readonly AiNode m_node;
		private readonly ArrayReader<AiNodeReflection.Variable> m_descriptions;
		private int m_index;

		public Enumerator(AiNode node, ArrayReader<AiNodeReflection.Variable> descriptions)
		{
			m_node = node;
			m_descriptions = descriptions;
			// The index starts at -1 so the first MoveNext moves to item 0; an empty list ends
			// iteration at once.
			m_index = -1;
		}

		public BrainVariable Current => new BrainVariable(m_node, m_descriptions[m_index]);

		void System.IDisposable.Dispose() { }

		object IEnumerator.Current => Current;

		public bool MoveNext()
		{
			m_index += 1;

			return m_index < m_descriptions.Count;
		}

		void IEnumerator.Reset()
		{
			m_index = -1;
		}
	}
}
