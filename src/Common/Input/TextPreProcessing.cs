using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

/// <summary>Texts made ready to show: an input tag &lt;input=ActionName&gt; becomes the bindings of that action.</summary>
public static class TextPreProcessing
{
    public const string InputTagStart = "<input=";

    private static readonly List<ITextPreProcessingNotify> s_notify = new List<ITextPreProcessingNotify>(32);
    private static Dictionary<string, InputAction> s_actions;

    public static int Version { get; private set; }

    public static void AddNotify(ITextPreProcessingNotify notify) => s_notify.Add(notify);

    public static void RemoveNotify(ITextPreProcessingNotify notify) => s_notify.Remove(notify);

    public static void RaiseChanged()
    {
        Version++;
        s_actions = null;
        foreach (var notify in s_notify.ToArray())
            notify.Notify();
    }

    /// <summary>Writes the text with its input tags replaced into the result; false when it had none.</summary>
    public static bool Process(string text, StringBuilder result)
    {
        int start = text != null ? text.IndexOf(InputTagStart, StringComparison.Ordinal) : -1;
        if (start < 0)
        {
            result.Append(text);
            return false;
        }

        int position = 0;
        for (; start >= 0; start = text.IndexOf(InputTagStart, position, StringComparison.Ordinal))
        {
            int end = text.IndexOf('>', start);
            if (end < 0)
                break;
            result.Append(text, position, start - position);
            var actionName = text.Substring(start + InputTagStart.Length, end - start - InputTagStart.Length);
            result.Append(InputBindingTextPreprocessor.ShortInput.GetBinding(FindAction(actionName)).Text ?? actionName);
            position = end + 1;
        }
        result.Append(text, position, text.Length - position);
        return true;
    }

    private static InputAction FindAction(string actionName)
    {
        if (s_actions == null)
        {
            s_actions = new Dictionary<string, InputAction>(StringComparer.OrdinalIgnoreCase);
            foreach (var reference in Resources.FindObjectsOfTypeAll<InputActionReference>())
            {
                if (reference.action != null)
                    s_actions[reference.action.name] = reference.action;
            }
        }
        return s_actions.TryGetValue(actionName, out var action) ? action : null;
    }
}

/// <summary>Texts that react when the text preprocessing changes (input bindings, hint device).</summary>
public interface ITextPreProcessingNotify
{
    void Notify();
}

/// <summary>Input settings and bindings changed: the texts showing bindings follow.</summary>
public static class Inputs
{
    public static void RaiseChanged() => TextPreProcessing.RaiseChanged();
}

/// <summary>The device the player used last (a button pressed on it), for hints in Auto mode.</summary>
public static class ActiveInputDevice
{
    public static InputDevice CurrentDevice { get; private set; }

    [RuntimeInitializeOnLoadMethod]
    private static void Initialize()
    {
        InputSystem.onAnyButtonPress.Call(control =>
        {
            if (control.device != CurrentDevice)
            {
                CurrentDevice = control.device;
                Inputs.RaiseChanged();
            }
        });
    }
}
