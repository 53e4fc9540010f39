/*
 * Combines several independent enable requests on the same Component into one active state: the
 * component is active only while every bit of its BitField64 is set. CreateController registers
 * each component once in m_components and gives each caller a Controller with its own bit index.
 * Controllers reach their shared element through the manager and an array index rather than a
 * stored reference, so they keep working after the array grows.
 */
using System;
using UnityEngine;

public class StateManager : MonoBehaviour
{
    private Element[] m_components = Array.Empty<Element>();
    /// <summary>
    /// Number of used slots in m_components; the array may be longer.
    /// </summary>
    private int m_count;

    public Controller CreateController(Component targetComponent)
    {
        for (int i = 0; i < m_count; ++i)
        {
            ref var element = ref m_components[i];
            if (element.Component == targetComponent)
            {
                // A known component gets the next bit, so the third controller created for it uses
                // bit 2.
                return new Controller(this, i, element.ControllerCount++);
            }
        }

        ++m_count;
        ArrayHelper.EnsureCapacity(ref m_components, m_count);
        m_components[m_count - 1] = new Element()
        {
            Component = targetComponent,
            ControllerCount = 1,
            State = BitField64.Full
        };
        return new Controller(this, m_count - 1, 0);
    }

    public struct Controller
    {
        public readonly StateManager State;
        public readonly int ComponentIndex;
        public readonly int ControllerIndex;

        public Controller(StateManager state, int componentIndex, int controllerIndex)
        {
            State = state;
            ComponentIndex = componentIndex;
            ControllerIndex = controllerIndex;
        }

        /// <summary>
        /// True only while every controller bit of the component is set.
        /// </summary>
        public bool EffectiveState => State.m_components[ComponentIndex].State.IsFull;
        public bool Enabled
        {
            readonly get => State.m_components[ComponentIndex].State.GetBit(ControllerIndex);
            set
            {
                ref var element = ref State.m_components[ComponentIndex];
                if (value)
                {
                    // Activation fires only on the transition to full. Trace with two controllers:
                    // disabling bit 0 deactivates, disabling bit 1 does nothing, enabling bit 0
                    // does nothing, and enabling bit 1 activates.
                    if (!element.State.IsFull)
                    {
                        element.State.SetBit(ControllerIndex);
                        if (element.State.IsFull)
                        {
                            element.Component.SetActive(true);
                        }
                    }
                }
                else
                {
                    // The state is read before the bit is cleared, so SetActive(false) is called
                    // only when the element was fully enabled, not again for each later disable.
                    var state = element.State.IsFull;
                    element.State.ClearBit(ControllerIndex);
                    if (state)
                    {
                        element.Component.SetActive(false);
                    }
                }
            }
        }
    }

    public struct Element
    {
        public Component Component;
        public BitField64 State;
        public int ControllerCount;
    }
}
