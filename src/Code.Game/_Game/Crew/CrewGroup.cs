/*
 * Bundles a reference to one group definition and its agent list, so callers edit the original
 * storage rather than a copy. Because it is a ref struct, it can only live on the stack.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Core;
using UnityEngine;
using static Core.ArrayExtensions;

public readonly ref struct CrewGroup
{
    private readonly Span<CrewGroupDefinition> m_definition;
    private readonly Span<ArrayList<Agent>> m_agents;

    public CrewGroup(ref CrewGroupDefinition definition, ref ArrayList<Agent> list)
    {
        // A ref struct holds a reference to a caller-owned element through a length-one span.
        m_agents = MemoryMarshal.CreateSpan(ref list, 1);
        m_definition = MemoryMarshal.CreateSpan(ref definition, 1);
    }

    public ref CrewGroupDefinition Definition => ref m_definition[0];
    public ref ArrayList<Agent> AgentList => ref m_agents[0];
    public ReadOnlySpan<Agent> Agents => m_agents[0].AsReadOnlySpan();
}
