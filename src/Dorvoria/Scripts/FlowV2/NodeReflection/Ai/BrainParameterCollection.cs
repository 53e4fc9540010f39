/*
 * Exposes a node's parameters as a read-only list without copying them. Each element is a
 * BrainParameter built on demand from the node and one descriptor entry, and lookup by id scans
 * the descriptor array. Enumeration uses a struct enumerator, so foreach over the collection type
 * itself avoids boxing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public readonly struct BrainParameterCollection : IReadOnlyList<BrainParameter>
{
    public struct Enumerator : IEnumerator<BrainParameter>
    {
        private readonly AiNode m_node;
        private readonly ArrayReader<AiNodeReflection.Parameter> m_descriptions;
        private int m_index;

        public Enumerator(AiNode node, ArrayReader<AiNodeReflection.Parameter> descriptions)
        {
            m_node = node;
            m_descriptions = descriptions;
            // Starts before the first element, so MoveNext must be called once before Current is
            // valid, as foreach does.
            m_index = -1;
        }

        public BrainParameter Current => new BrainParameter(m_node, m_descriptions[m_index]);

        void IDisposable.Dispose()
        {
        }

        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            m_index++;
            return m_index < m_descriptions.Count;
        }

        void IEnumerator.Reset()
        {
            m_index = -1;
        }
    }

    public readonly AiNode Node;
    public readonly ArrayReader<AiNodeReflection.Parameter> Descriptions;

    /// <summary>
    /// Total number of parameters
    /// </summary>
    public int Count => Descriptions.Count;

    public BrainParameter this[int index] => new BrainParameter(Node, Descriptions[index]);

    public BrainParameterCollection(AiNode node, ArrayReader<AiNodeReflection.Parameter> descriptions)
    {
        Node = node;
        Descriptions = descriptions;
    }

    public bool TryGetIndex(string ParameterId, out int index)
    {
        // Scans from the end, so with duplicate ids the last match wins; when nothing matches, the
        // loop leaves index at -1. Only Id is compared, not FormerIds, unlike
        // AiNodeReflection.TryGetParameter.
        for (index = Descriptions.Count - 1; index >= 0; --index)
        {
            if (Descriptions[index].Id == ParameterId)
            {
                return true;
            }
        }
        return false;
    }

    public bool TryGet(string ParameterId, out BrainParameter Parameter)
    {
        // Uses the same backward scan as TryGetIndex; on a miss, Parameter is the default struct
        // with no node and no description.
        for (int i = Descriptions.Count - 1; i >= 0; --i)
        {
            var d = Descriptions[i];
            if (d.Id == ParameterId)
            {
                Parameter = new BrainParameter(Node, d);
                return true;
            }
        }
        Parameter = default;
        return false;
    }

    public Enumerator GetEnumerator()
    {
        return new Enumerator(Node, Descriptions);
    }

    IEnumerator<BrainParameter> IEnumerable<BrainParameter>.GetEnumerator()
    {
        return GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
