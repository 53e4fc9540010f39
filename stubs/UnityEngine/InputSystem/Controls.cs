// Stand-in for the Input System's controls and devices (InputControl, ButtonControl, KeyControl, AxisControl, Vector2Control,
// Keyboard, Mouse, Pointer, Gamepad, Joystick): each control holds a value; no device presses a button.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal string m_Name, m_DisplayName, m_ShortDisplayName, m_Layout;
        internal InputControl m_Parent;
        internal InputDevice m_Device;
        internal readonly List<InputControl> m_Children = new List<InputControl>();
        internal readonly List<string> m_Usages = new List<string>();

        public string name => m_Name;
        public string displayName => m_DisplayName ?? m_Name;
        public string shortDisplayName => m_ShortDisplayName;
        public string layout => m_Layout;
        public InputDevice device => m_Device;
        public string path => (m_Parent == null ? "" : m_Parent.path) + "/" + m_Name;
        public ReadOnlyArray<string> usages => new ReadOnlyArray<string>(m_Usages.ToArray());

        public override string ToString() => $"{layout}:{path}";

        internal T Add<T>(T child, string name, string displayName = null, string shortDisplayName = null, string layout = null, string usage = null) where T : InputControl
        {
            child.m_Name = name;
            child.m_DisplayName = displayName;
            child.m_ShortDisplayName = shortDisplayName;
            child.m_Layout = layout ?? child.m_Layout;
            child.m_Parent = this;
            child.SetDevice(m_Device);
            if (usage != null) child.m_Usages.Add(usage);
            m_Children.Add(child);
            return child;
        }

        void SetDevice(InputDevice device)
        {
            m_Device = device;
            foreach (var c in m_Children) c.SetDevice(device);
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        TValue m_Value;
        public TValue value => m_Value;
        public TValue ReadValue() => m_Value;
        // Stand-in: the value the device reports for this control, as set by a caller.
        public virtual void SetValue(TValue value) => m_Value = value;
    }

    public class InputDevice : InputControl
    {
        public InputDevice() { m_Device = this; m_Layout = GetType().Name; m_Name = m_Layout; }
        public bool added => InputSystem.s_Devices.Contains(this);
        public virtual void MakeCurrent() { }
    }

    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, AltGr = RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta,
        LeftWindows = LeftMeta, RightWindows = RightMeta, LeftApple = LeftMeta, RightApple = RightMeta, LeftCommand = LeftMeta, RightCommand = RightMeta,
        ContextMenu, Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, OEM1, OEM2, OEM3, OEM4, OEM5, IMESelected
    }

    public class Keyboard : InputDevice
    {
        static Keyboard s_Current;
        readonly KeyControl[] m_Keys = new KeyControl[(int)Key.OEM5];

        public static Keyboard current { get { InputSystem.Init(); return s_Current; } private set => s_Current = value; }

        public Keyboard()
        {
            for (var key = Key.Space; key <= Key.OEM5; key++)
            {
                string n = key.ToString();
                // Display names are built from the Key names: Digit1 gives "1", LeftShift gives
                // "Left Shift", and a single letter stays as it is. Unity instead takes them from
                // the current keyboard layout.
                string display = n.StartsWith("Digit") ? n.Substring(5) : n.Length == 1 ? n : System.Text.RegularExpressions.Regex.Replace(n, "(?<=[a-z0-9])(?=[A-Z])", " ");
                string controlName = n.StartsWith("Digit") ? n.Substring(5) : char.ToLowerInvariant(n[0]) + n.Substring(1);
                m_Keys[(int)key - 1] = Add(new KeyControl(), controlName, display);
            }
        }

        public KeyControl this[Key key] => m_Keys[(int)key - 1];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl hKey => this[Key.H];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl oKey => this[Key.O];
        public KeyControl pKey => this[Key.P];
        public override void MakeCurrent() => current = this;
    }

    public class Pointer : InputDevice
    {
        static Pointer s_Current;
        public static Pointer current { get { InputSystem.Init(); return s_Current; } internal set => s_Current = value; }
        public Pointer()
        {
            position = Add(new Vector2Control(), "position", "Position");
            Add(new Vector2Control(), "delta", "Delta");
            Add(new ButtonControl(), "press", "Press");
        }
        public Vector2Control position { get; }
        public override void MakeCurrent() => current = this;
    }

    public class Mouse : Pointer
    {
        static Mouse s_Current;
        public static new Mouse current { get { InputSystem.Init(); return s_Current; } private set => s_Current = value; }
        public Mouse()
        {
            Add(new Vector2Control(), "scroll", "Scroll");
            Add(new ButtonControl(), "leftButton", "Left Button", "LMB");
            Add(new ButtonControl(), "rightButton", "Right Button", "RMB");
            Add(new ButtonControl(), "middleButton", "Middle Button", "MMB");
            Add(new ButtonControl(), "forwardButton", "Forward");
            Add(new ButtonControl(), "backButton", "Back");
        }
        /// <summary>
        /// The position changes at once, whereas in Unity the warp moves the system cursor and
        /// position shows it only after the next input update.
        /// </summary>
        public void WarpCursorPosition(Vector2 position) => this.position.SetValue(position);
        public override void MakeCurrent() { base.MakeCurrent(); current = this; }
    }

    public class Gamepad : InputDevice
    {
        static Gamepad s_Current;
        public static Gamepad current { get { InputSystem.Init(); return s_Current; } private set => s_Current = value; }
        public Gamepad()
        {
            Add(new ButtonControl(), "buttonSouth", "Button South", "A");
            Add(new ButtonControl(), "buttonEast", "Button East", "B");
            Add(new ButtonControl(), "buttonWest", "Button West", "X");
            Add(new ButtonControl(), "buttonNorth", "Button North", "Y");
            Add(new ButtonControl(), "leftShoulder", "Left Shoulder", "LB");
            Add(new ButtonControl(), "rightShoulder", "Right Shoulder", "RB");
            Add(new ButtonControl(), "leftTrigger", "Left Trigger", "LT");
            Add(new ButtonControl(), "rightTrigger", "Right Trigger", "RT");
            Add(new ButtonControl(), "start", "Start", usage: "Menu");
            Add(new ButtonControl(), "select", "Select");
            Add(new ButtonControl(), "leftStickPress", "Left Stick Press", "LS");
            Add(new ButtonControl(), "rightStickPress", "Right Stick Press", "RS");
            Add(new Vector2Control(), "leftStick", "Left Stick", "LS", "Stick");
            Add(new Vector2Control(), "rightStick", "Right Stick", "RS", "Stick");
            Add(new Vector2Control(), "dpad", "D-Pad", null, "Dpad");
        }
        public override void MakeCurrent() => current = this;
    }

    // No joystick is attached (the layout is known, for paths and rebinding filters).
    public class Joystick : InputDevice
    {
        public static Joystick current => null;
        public Joystick()
        {
            Add(new ButtonControl(), "trigger", "Trigger");
            Add(new Vector2Control(), "stick", "Stick", null, "Stick");
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        public enum Clamp { None, BeforeNormalize }
        public AxisControl() { m_Layout = "Axis"; }
        public Clamp clamp;
    }

    public class ButtonControl : AxisControl
    {
        public ButtonControl() { m_Layout = "Button"; clamp = Clamp.BeforeNormalize; }
        public bool isPressed => value >= InputSystem.settings.defaultButtonPressPoint;
        public bool wasPressedThisFrame => false;
    }

    public class KeyControl : ButtonControl
    {
        public KeyControl() { m_Layout = "Key"; }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public Vector2Control()
        {
            m_Layout = "Vector2";
            x = Add(new AxisControl(), "x", "X");
            y = Add(new AxisControl(), "y", "Y");
        }
        public AxisControl x { get; }
        public AxisControl y { get; }
        public override void SetValue(Vector2 value) { base.SetValue(value); x.SetValue(value.x); y.SetValue(value.y); }
    }
}
