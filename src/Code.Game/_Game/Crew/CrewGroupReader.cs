/*
 * Walks parallel arrays of group definitions and agent lists, yielding a CrewGroup view for each
 * index. The reader is its own enumerator, so foreach works over it without allocation.
 */
using System.Runtime.CompilerServices;
using Core;
using UnityEngine;
using static Core.ArrayExtensions;

public struct CrewGroupReader
{
    private CrewGroupDefinition[] m_definitions;
    private ArrayList<Agent>[] m_agentLists;

    private int m_index;

    public int Count => m_definitions.Length; 
    
    /// <summary>
    /// Before the first MoveNext the index is -1, so reading Current throws.
    /// </summary>
    public CrewGroup Current => this[m_index];
    
    public CrewGroup this[int index] => new(ref m_definitions[index], ref m_agentLists[index]);

    public CrewGroupReader(CrewGroupDefinition[] definitions, ArrayList<Agent>[] agentLists)
    {
        m_definitions = definitions;
        m_agentLists = agentLists;
        m_index = -1;
    }

    public bool MoveNext() => ++m_index < m_definitions.Length;
    
    public void Reset() => m_index = -1;

    /// <summary>
    /// Returns a copy, so a foreach does not advance this reader's own index.
    /// </summary>
    public CrewGroupReader GetEnumerator() => this;
}
