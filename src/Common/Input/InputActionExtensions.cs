using System;
using UnityEngine.InputSystem;

public static class InputActionExtensions
{
    /// <summary>The action is performed now: a button held past its press point, a value being given.</summary>
    public static bool IsPerformed(this InputAction action) => action.phase == InputActionPhase.Performed;

    public static bool TryGetBinding(this InputAction action, int bindingIndex, out InputBinding binding)
    {
        var bindings = action.bindings;
        bool found = bindingIndex >= 0 && bindingIndex < bindings.Count;
        binding = found ? bindings[bindingIndex] : default;
        return found;
    }

    public static bool HasUsage(this InputControl control, string usage)
    {
        foreach (var candidate in control.usages)
            if (string.Equals(candidate, usage, StringComparison.OrdinalIgnoreCase))
                return true;
        return false;
    }

    /// <summary>The control of the device at the path, read from <paramref name="indexInPath"/> (after the device part).</summary>
    public static bool TryFindChild(this InputDevice device, string path, int indexInPath, out InputControl control)
    {
        control = InputControlPath.TryFindChild(device, path, indexInPath);
        return control != null;
    }
}
