// Stand-in for the Input System's actions (InputAction, InputActionMap, InputActionAsset, InputActionReference, InputBinding):
// bindings, paths and overrides are held as data; no device drives an action, so it is never started, performed or canceled.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public sealed class InputAction : IDisposable
    {
        public struct CallbackContext { }

        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        bool m_Enabled;

        public InputAction(string name = null, InputActionType type = default, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null) m_Bindings.Add(new InputBinding(binding, name));
        }

        public string name { get; }
        public InputActionType type { get; }
        public Guid id { get; } = Guid.NewGuid();
        public string expectedControlType { get; set; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings.ToArray());
        // No device drives an action: it holds no value or control and is never pressed.
        public InputControl activeControl => null;
        public InputActionPhase phase => m_Enabled ? InputActionPhase.Waiting : InputActionPhase.Disabled;
        public bool triggered => false;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable() => m_Enabled = true;

        public void Disable() => m_Enabled = false;

        public void Dispose() => Disable();

        public TValue ReadValue<TValue>() where TValue : struct => default;

        public bool IsPressed() => false;
        public bool IsInProgress() => false;
        public bool WasPressedThisFrame() => false;
        public bool WasReleasedThisFrame() => false;
    }

    public sealed class InputActionMap
    {
        internal readonly List<InputAction> m_Actions = new List<InputAction>();
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(m_Actions.ToArray());
    }

    public class InputActionAsset : ScriptableObject
    {
        internal readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(m_ActionMaps.ToArray());
        public ReadOnlyArray<InputDevice>? devices { get; set; }
    }

    public class InputActionReference : ScriptableObject
    {
        InputAction m_Action;
        public InputAction action => m_Action;
        /// <summary>
        /// Any action is accepted, including one that belongs to no map or asset, which Unity's Set
        /// rejects with an exception; the reference takes the action's name.
        /// </summary>
        public void Set(InputAction action) { m_Action = action; name = action?.name; }
        public static InputActionReference Create(InputAction action) { var reference = CreateInstance<InputActionReference>(); reference.Set(action); return reference; }
        public static implicit operator InputAction(InputActionReference reference) => reference?.action;
    }

    [Serializable]
    public struct InputBinding : IEquatable<InputBinding>
    {
        [Flags]
        public enum DisplayStringOptions { DontUseShortDisplayNames = 1, DontOmitDevice = 2, IgnoreBindingOverrides = 8 }
        [Flags] internal enum Flags { None = 0, Composite = 1, PartOfComposite = 2 }

        public const char Separator = ';';
        internal Flags m_Flags;

        public InputBinding(string path, string action = null, string groups = null, string name = null)
        {
            this = default;
            this.path = path; this.action = action; this.groups = groups; this.name = name;
        }

        public string name { get; set; }
        public Guid id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get => (m_Flags & Flags.Composite) != 0; set => m_Flags = value ? m_Flags | Flags.Composite : m_Flags & ~Flags.Composite; }
        public bool isPartOfComposite { get => (m_Flags & Flags.PartOfComposite) != 0; set => m_Flags = value ? m_Flags | Flags.PartOfComposite : m_Flags & ~Flags.PartOfComposite; }
        public string effectivePath => overridePath ?? path;

        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };
        public static InputBinding MaskByGroups(params string[] groups) => new InputBinding { groups = string.Join(Separator.ToString(), groups.Where(g => !string.IsNullOrEmpty(g))) };

        // A mask matches a binding when every field the mask sets matches (groups: any of the mask's groups).
        public bool Matches(InputBinding binding)
        {
            if (path != null && !string.Equals(path, binding.effectivePath, StringComparison.OrdinalIgnoreCase)) return false;
            if (action != null && !string.Equals(action, binding.action, StringComparison.OrdinalIgnoreCase)) return false;
            if (name != null && !string.Equals(name, binding.name, StringComparison.OrdinalIgnoreCase)) return false;
            if (id != Guid.Empty && id != binding.id) return false;
            if (groups != null)
            {
                var theirs = (binding.groups ?? string.Empty).Split(Separator);
                if (!groups.Split(Separator).Any(g => theirs.Contains(g, StringComparer.OrdinalIgnoreCase))) return false;
            }
            return true;
        }

        public string ToDisplayString(DisplayStringOptions options = default, InputControl control = null)
        {
            var p = (options & DisplayStringOptions.IgnoreBindingOverrides) != 0 ? path : effectivePath;
            if (isComposite || string.IsNullOrEmpty(p)) return string.Empty;
            return InputControlPath.ToHumanReadableString(p, options, control);
        }

        public bool Equals(InputBinding other) => string.Equals(effectivePath, other.effectivePath, StringComparison.OrdinalIgnoreCase) && string.Equals(groups, other.groups, StringComparison.OrdinalIgnoreCase)
            && string.Equals(action, other.action, StringComparison.OrdinalIgnoreCase) && string.Equals(name, other.name, StringComparison.OrdinalIgnoreCase) && m_Flags == other.m_Flags;
        public override bool Equals(object obj) => obj is InputBinding other && Equals(other);
        public override int GetHashCode() => (effectivePath ?? string.Empty).ToLowerInvariant().GetHashCode();
        public static bool operator ==(InputBinding left, InputBinding right) => left.Equals(right);
        public static bool operator !=(InputBinding left, InputBinding right) => !left.Equals(right);
    }

    public static class InputActionSetupExtensions
    {
        public static void AddBinding(this InputAction action, string path, string groups = null)
            => action.m_Bindings.Add(new InputBinding(path, action.name, groups) { id = Guid.NewGuid() });
    }

    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            var binding = action.m_Bindings[bindingIndex];
            binding.overridePath = path;
            action.m_Bindings[bindingIndex] = binding;
        }

        // The interactive rebind: no device presses a button, so it ends only when completed or cancelled.
        public sealed class RebindingOperation : IDisposable
        {
            Action<RebindingOperation> m_OnComplete, m_OnCancel;

            public InputAction action { get; private set; }
            public ReadOnlyArray<InputControl> candidates => new ReadOnlyArray<InputControl>(Array.Empty<InputControl>());
            bool started;

            public RebindingOperation WithAction(InputAction action) { this.action = action; return this; }
            /// <summary>
            /// These settings are accepted and ignored, whereas Unity uses them to pick, filter and
            /// limit the controls a rebind may choose.
            /// </summary>
            public RebindingOperation WithTargetBinding(int bindingIndex) => this;
            public RebindingOperation WithExpectedControlType(string layoutName) => this;
            public RebindingOperation WithControlsExcluding(string path) => this;
            public RebindingOperation WithCancelingThrough(string binding) => this;
            public RebindingOperation WithBindingMask(InputBinding? bindingMask) => this;
            public RebindingOperation WithMatchingEventsBeingSuppressed(bool value = true) => this;
            public RebindingOperation OnMatchWaitForAnother(float seconds) => this;
            public RebindingOperation OnPotentialMatch(Action<RebindingOperation> callback) => this;
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { m_OnComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { m_OnCancel = callback; return this; }
            public void RemoveCandidate(InputControl control) { }

            public RebindingOperation Start()
            {
                started = true;
                return this;
            }

            /// <summary>
            /// Candidates are always empty and the target binding index is dropped, so no override
            /// path is ever written, unlike in Unity's rebind. Complete and Cancel only clear
            /// started and run their callback, and they do nothing unless Start came first.
            /// </summary>
            public void Complete()
            {
                if (!started) return;
                Finish();
                m_OnComplete?.Invoke(this);
            }

            public void Cancel()
            {
                if (!started) return;
                Finish();
                m_OnCancel?.Invoke(this);
            }

            void Finish() => started = false;

            /// <summary>
            /// This clears action and started but keeps the OnComplete and OnCancel callbacks,
            /// whereas Unity's Reset drops the whole configuration.
            /// </summary>
            public RebindingOperation Reset()
            {
                Finish();
                action = null;
                return this;
            }

            public void Dispose() => Reset();
        }
    }
}
