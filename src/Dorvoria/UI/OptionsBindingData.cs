/*
 * Packs up to four binding indices, one byte per slot, into Bindings and resolves them to bindings
 * of the wrapped input action. A byte of 0xFF marks an empty slot.
 */
using System;

using UnityEngine.InputSystem;

[Serializable]
public struct OptionsBindingData
{
    public InputActionDefinition    Action;
    public uint                     Bindings;
    public string                   CompositeName;

    /// <summary>
    /// The slot selects a byte. For index 2 the shift is 16, so the getter returns bits 16 to 23.
    /// The setter clears the mask 0x00FF0000 and ORs in the new byte, leaving the other slots
    /// unchanged. The indexer itself does no range check.
    /// </summary>
    public byte this[int index]
    {
        get
        {
            int shift = index * 8;
            return (byte)(Bindings >> shift);
        }
        set
        {
            int shift   = index * 8;
            uint mask   = 0xFFu << shift;
            Bindings    = (Bindings & ~mask) | ((uint)value << shift);
        }
    }

    public bool TryGetBinding(int index, out InputBinding binding)
    {
        if(TryGetBindingIndex(index, out var i))
        {
            binding = Action.Action.bindings[i];
            return true;
        }
        else
        {
            binding = default;
            return false;
        }
    }

    public bool TryGetBindingIndex(int index, out int bindingIndex)
    {
        // An index outside 0 to 3 is read as 0xFF, so it reports no binding instead of shifting
        // past the uint. Valid binding indices are therefore 0 to 254.
        var i = index >= 0 && index < 4 ? this[index] : 0xFF;
        if(i != 0xFF)
        {
            bindingIndex = i;
            return true;
        }
        else
        {
            bindingIndex = -1;
            return false;
        }
    }
}
