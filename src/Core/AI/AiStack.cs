using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stack wrapper that reuses memory of existing cleared entries. Entries in the stack must therefore be checked if they are null before using them.
/// </summary>
public class AiStack
{
    private AiNodeData[] m_stack = EmptyArray<AiNodeData>.Value;
    private int m_count;

    public int Count => m_count;
    public AiNodeData[] Data => m_stack;

    public AiNodeData Top => m_count > 0 ? m_stack[m_count - 1] : default;

    public AiStack(int defaultCapacity = 8)
    {
        m_stack = new AiNodeData[defaultCapacity];
    }

    public void Clear()
    {
        m_count = 0;
        Array.Clear(m_stack, 0, m_stack.Length);
    }

    public void Push(AiNode node)
    {
        ArrayHelper.EnsureCapacity(ref m_stack, m_count + 1);
        Push(ref m_stack[m_count], node);
        m_count++;
    }

    public AiNodeData Pop()
    {
        m_count--;
        return Pop(ref m_stack[m_count]);
    }

    private AiNodeData Pop(ref AiNodeData data)
    {
        var top = data;
        data.Node = null;
        return top;
    }

    private void Push(ref AiNodeData data, AiNode node)
    {
        data.Node = node;
        data.OwnsThreads = false;
        if (node.PreciseFirstTick)
        {
            data.LastTickTime = Time.time;
        }
        else
        {
            data.LastTickTime = Time.time - UnityEngine.Random.Range(0f, Mathf.Min(1f, node.TickInterval));
        }

        data.SlotVersion++;
    }

    /// <summary>
    /// Get the safe AiNodeId for a node at 'index', which can be stored and later
    /// be used for node event resolution
    /// </summary>
    public AiNodeId GetNodeId(int nodeIndex)
    {
        return new AiNodeId { NodeIndex = nodeIndex, SlotVersion = m_stack[nodeIndex].SlotVersion };
    }
}
