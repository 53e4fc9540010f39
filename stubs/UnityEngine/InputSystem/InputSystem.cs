// Stand-in for the Input System's entry points (InputSystem, InputSettings, InputProcessor, InputControlPath, layouts, ReadOnlyArray,
// InputSystemUIInputModule): a Keyboard, a Mouse and a Gamepad are present from the start; layouts are known by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputSettings : ScriptableObject
    {
        public float defaultButtonPressPoint { get; set; } = 0.5f;
        public float defaultHoldTime { get; set; } = 0.4f;
    }

    // Marks a string field as holding a control path (Unity keeps it in .Layouts; src/ also names it with only this namespace imported).
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InputControlAttribute : PropertyAttribute { }

    public abstract class InputProcessor<TValue> where TValue : struct
    {
        public abstract TValue Process(TValue value, InputControl control);
    }

    public static class InputSystem
    {
        internal static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        static readonly Dictionary<string, (Func<InputControl> create, string baseLayout)> s_Layouts = new Dictionary<string, (Func<InputControl>, string)>(StringComparer.OrdinalIgnoreCase)
        {
            ["Keyboard"] = (() => new Keyboard(), null), ["Pointer"] = (() => new Pointer(), null), ["Mouse"] = (() => new Mouse(), "Pointer"),
            ["Gamepad"] = (() => new Gamepad(), null), ["Joystick"] = (() => new Joystick(), null),
            ["Axis"] = (() => new AxisControl(), null), ["Button"] = (() => new ButtonControl(), "Axis"), ["Key"] = (() => new KeyControl(), "Button"),
            ["Vector2"] = (() => new Vector2Control(), null), ["Stick"] = (() => new Vector2Control(), "Vector2"), ["Dpad"] = (() => new Vector2Control(), "Vector2"),
        };
        static readonly AnyButtonObservable s_AnyButton = new AnyButtonObservable();

        static InputSystem()
        {
            AddDevice<Keyboard>();
            AddDevice<Mouse>();
            AddDevice<Gamepad>();
        }

        internal static void Init() { }

        public static InputSettings settings { get; set; } = ScriptableObject.CreateInstance<InputSettings>();
        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(s_Devices.ToArray());
        /// <summary>
        /// The observable never calls its subscribers, and the handle it returns does nothing on
        /// Dispose; in Unity each button press is reported to subscribers.
        /// </summary>
        public static IObservable<InputControl> onAnyButtonPress => s_AnyButton;

        public static TDevice AddDevice<TDevice>() where TDevice : InputDevice, new()
        {
            var device = new TDevice();
            s_Devices.Add(device);
            device.MakeCurrent();
            return device;
        }

        /// <summary>
        /// Nothing is registered, so the processor cannot be found by name, unlike Unity, where
        /// registration makes it usable in a binding's processor string.
        /// </summary>
        public static void RegisterProcessor<T>() { }

        public static string GetNameOfBaseLayout(string layoutName) => s_Layouts.TryGetValue(layoutName, out var l) ? l.baseLayout : null;

        internal static bool IsLayoutOrBase(string layout, string expected)
        {
            for (var l = layout; l != null; l = GetNameOfBaseLayout(l)) if (string.Equals(l, expected, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        public static InputControlLayout LoadLayout(string name)
            => s_Layouts.TryGetValue(name, out var l) ? new InputControlLayout(name, l.create()) : null;
        public static InputControlLayout LoadLayout<TControl>() where TControl : InputControl
            => LoadLayout(s_Layouts.FirstOrDefault(l => l.Value.create().GetType() == typeof(TControl)).Key ?? typeof(TControl).Name);

        sealed class AnyButtonObservable : IObservable<InputControl>
        {
            public IDisposable Subscribe(IObserver<InputControl> observer) => new Unsubscriber(null);
        }

        sealed class Unsubscriber : IDisposable
        {
            Action m_Dispose;
            public Unsubscriber(Action dispose) { m_Dispose = dispose; }
            public void Dispose() { m_Dispose?.Invoke(); m_Dispose = null; }
        }
    }

    public static class InputControlPath
    {
        public const char Separator = '/';

        // Finds the child of control named by path from indexInPath on ("a/b" components, case-insensitive, '*' matches any run of characters).
        public static InputControl TryFindChild(InputControl control, string path, int indexInPath = 0)
        {
            if (control == null || path == null) return null;
            var current = control;
            foreach (var part in path.Substring(Math.Min(indexInPath, path.Length)).Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries))
            {
                current = current.m_Children.FirstOrDefault(c => NameMatches(part, c.name));
                if (current == null) return null;
            }
            return current == control ? null : current;
        }

        // Resolves a binding path ("<Layout>/control/...") against device.
        public static InputControl TryFindControl(InputControl device, string path)
        {
            // Unlike Unity's paths, usage components ({Menu}) and display-name components (#(...))
            // are not understood; each part matches a child only by name, with '*' as a wildcard.
            if (string.IsNullOrEmpty(path) || device == null) return null;
            int slash = path.IndexOf(Separator, 1);
            var head = slash < 0 ? path : path.Substring(0, slash);
            if (!DeviceMatches(head, device)) return null;
            return slash < 0 ? device : TryFindChild(device, path, slash + 1);
        }

        public static string ToHumanReadableString(string path, InputBinding.DisplayStringOptions options = default, InputControl control = null)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            int slash = path.IndexOf(Separator, 1);
            string deviceName = (slash < 0 ? path : path.Substring(0, slash)).Trim('<', '>', '/');
            control ??= InputSystem.s_Devices.Select(d => TryFindControl(d, path)).FirstOrDefault(c => c != null);
            string text = control != null && control != control.device
                ? ((options & InputBinding.DisplayStringOptions.DontUseShortDisplayNames) == 0 && control.shortDisplayName != null ? control.shortDisplayName : control.displayName)
                : slash < 0 ? deviceName : Humanize(path.Substring(slash + 1));
            return (options & InputBinding.DisplayStringOptions.DontOmitDevice) != 0 && slash > 0 ? $"{text} [{deviceName}]" : text;
        }

        static string Humanize(string s)
        {
            var parts = s.Split(Separator).Select(p => p.Length == 0 ? p : char.ToUpperInvariant(p[0]) + System.Text.RegularExpressions.Regex.Replace(p.Substring(1), "(?<=[a-z0-9])(?=[A-Z])", " "));
            return string.Join("/", parts);
        }

        static bool DeviceMatches(string head, InputControl device)
        {
            head = head.TrimStart(Separator);
            if (head.StartsWith("<")) return InputSystem.IsLayoutOrBase(device.layout, head.Trim('<', '>'));
            return NameMatches(head, device.name);
        }

        static bool NameMatches(string pattern, string name) => pattern.Contains('*')
            ? System.Text.RegularExpressions.Regex.IsMatch(name, "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)
            : string.Equals(pattern, name, StringComparison.OrdinalIgnoreCase);
    }
}

namespace UnityEngine.InputSystem.Layouts
{
    public class InputControlLayout
    {
        public struct ControlItem
        {
            public string name { get; internal set; }
            public string displayName { get; internal set; }
            public string shortDisplayName { get; internal set; }
            public string layout { get; internal set; }
        }

        readonly ControlItem[] m_Controls;
        internal InputControlLayout(string name, InputControl prototype)
        {
            this.name = name;
            m_Controls = prototype.m_Children.Select(c => new ControlItem { name = c.name, displayName = c.displayName, shortDisplayName = c.shortDisplayName, layout = c.layout }).ToArray();
        }

        public string name { get; }
        public ReadOnlyArray<ControlItem> controls => new ReadOnlyArray<ControlItem>(m_Controls);
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        internal TValue[] m_Array;
        internal int m_StartIndex, m_Length;

        public ReadOnlyArray(TValue[] array) { m_Array = array; m_StartIndex = 0; m_Length = array?.Length ?? 0; }
        public ReadOnlyArray(TValue[] array, int index, int length) { m_Array = array; m_StartIndex = index; m_Length = length; }

        public int Count => m_Length;
        /// <summary>
        /// The index is not checked against Count, so an index past the view can still read the
        /// backing array or throw IndexOutOfRangeException, whereas Unity throws
        /// ArgumentOutOfRangeException for any index outside the view.
        /// </summary>
        public TValue this[int index] => m_Array[m_StartIndex + index];
        public IEnumerator<TValue> GetEnumerator() { for (int i = 0; i < m_Length; i++) yield return m_Array[m_StartIndex + i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Observable
    {
        public static IDisposable Call<TValue>(this IObservable<TValue> source, Action<TValue> action) => source.Subscribe(new CallObserver<TValue>(action));

        sealed class CallObserver<TValue> : IObserver<TValue>
        {
            readonly Action<TValue> m_Action;
            public CallObserver(Action<TValue> action) { m_Action = action; }
            public void OnNext(TValue value) => m_Action(value);
            public void OnCompleted() { }
            public void OnError(Exception error) => Debug.LogException(error);
        }
    }
}

namespace UnityEngine.InputSystem.Processors
{
    public class ScaleVector2Processor : InputProcessor<Vector2>
    {
        public float x = 1f, y = 1f;
        public override Vector2 Process(Vector2 value, InputControl control) => new Vector2(value.x * x, value.y * y);
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    [Flags] public enum InputUpdateType { None = 0, Dynamic = 1, Fixed = 2, BeforeRender = 4, Editor = 8, Manual = 16 }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : EventSystems.BaseInputModule
    {
        public InputActionReference move { get; set; }
        public InputActionReference submit { get; set; }
    }
}
