using System;
using UnityEngine;
using UnityEngine.InputSystem;

// Old input manager key codes to the input system's keys.
public static class KeyCodeExtensions
{
    // The key of the same name (Alpha1 -> Digit1, Keypad1 -> Numpad1, Return -> Enter...); Key.None for mouse buttons
    // and codes the keyboard has no key for.
    public static Key ToKey(this KeyCode code)
    {
        string name = code.ToString();
        if (name.StartsWith("Alpha")) name = "Digit" + name.Substring(5);
        else if (name.StartsWith("Keypad")) name = "Numpad" + name.Substring(6);
        else if (code == KeyCode.Return) name = nameof(Key.Enter);
        else if (code == KeyCode.BackQuote) name = nameof(Key.Backquote);
        else if (code == KeyCode.Numlock) name = nameof(Key.NumLock);
        name = name.Replace("Control", "Ctrl").Replace("Command", "Meta").Replace("Windows", "Meta").Replace("Apple", "Meta");
        return Enum.TryParse(name, out Key key) && Enum.IsDefined(typeof(Key), key) ? key : Key.None;
    }
}
