/*
 * Read-only list view that pairs one AI node with its port descriptions. Each access builds a
 * fresh BrainPort value instead of storing one. The struct enumerator lets foreach run without
 * allocating.
 */
using System.Collections;
using System.Collections.Generic;

public readonly struct BrainPortCollection : IReadOnlyList<BrainPort>
{
	public readonly AiNode Node;
	public readonly ArrayReader<AiNodeReflection.Port> Descriptions;

	public int Count => Descriptions.Count;

	/// <summary>
	/// Indexing and Count both come from the descriptions, so the view changes whenever they
	/// change.
	/// </summary>
	public BrainPort this[int index] => new BrainPort(Node, Descriptions[index]);

	public BrainPortCollection(AiNode node, ArrayReader<AiNodeReflection.Port> descriptions)
	{
		Node = node;
		Descriptions = descriptions;
	}

	public Enumerator GetEnumerator() => new Enumerator(Node, Descriptions);
	IEnumerator<BrainPort> IEnumerable<BrainPort>.GetEnumerator() => GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	public struct Enumerator : IEnumerator<BrainPort>
	{
		private readonly AiNode m_node;
		private readonly ArrayReader<AiNodeReflection.Port> m_descriptions;
		private int m_index;

		public Enumerator(AiNode node, ArrayReader<AiNodeReflection.Port> descriptions)
		{
			m_node = node;
			m_descriptions = descriptions;
			// Starts before the first item, so MoveNext must be called before Current is read.
			m_index = -1;
		}

		public BrainPort Current => new BrainPort(m_node, m_descriptions[m_index]);

		void System.IDisposable.Dispose() { }

		object IEnumerator.Current => Current;

		public bool MoveNext()
		{
			// Returns false once the index passes the last description; an empty list stops on the
			// first call.
			m_index += 1;

			return m_index < m_descriptions.Count;
		}

		void IEnumerator.Reset()
		{
			m_index = -1;
		}
	}
}
