/*
 * Converts input bindings from version-1 options files into Input System binding overrides.
 * UpgradeBindings deserializes the old binding list from the same JSON and maps each old action
 * name through a fixed table to an action id, plus an optional composite part. It then finds the
 * matching keyboard-and-mouse binding on that action and records an override only when the old key
 * differs from that binding's path. Only button entries that resolve to a keyboard key are carried
 * over. The nested Binding struct mirrors the old record and can also render stored codes as
 * display text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

[Serializable]
public class OptionsCompatibilityVersion1
{
    /// <summary>
    /// Keys are compared case-insensitively. Each value starts with a 32-character id, and
    /// composite parts follow it after a comma, which is the layout TryFindAction depends on.
    /// </summary>
    private static readonly Dictionary<string, string> m_actionIdToGuid = new(StringComparer.OrdinalIgnoreCase)
    {
        { "Chat",           "d6ed23119543495fa52a42cb74d5a0a7" },
        { "Crouch",         "e51b4421f3854a96bb1c2710ceb0cab3" },
        { "DumpAll",        "6398005c92d04a0fa7ed9b488c265df5" },
        { "EmptyHands",     "638b38f86ed94f2686837e7f777a54d0" },
        { "Fire1",          "b6f8fc9ca8a34f028ef18c25bf0815f5" },
        { "Fire2",          "010dd103000645a8b296d4e9a95d6c94" },
        { "HandComputer",   "9ecbec3575ed4b318edf41f2baed1f9c" },
        { "Help",           "4e87a691c39e4af8b9ee4db8166b0834" },
        { "Interact",       "0a786041ee37454eb8a3423609de6395" },
        { "Inventory",      "5016be2e66e74c399b28e9a46d188570" },
        { "Jump",           "7956e56404084dd09605dbe5c5acec60" },
        { "LookUp",         "296656bde0c047dbaa2aaf62281f8f6e, up" },
        { "LookDown",       "296656bde0c047dbaa2aaf62281f8f6e, down" },
        { "LookLeft",       "296656bde0c047dbaa2aaf62281f8f6e, left" },
        { "LookRight",      "296656bde0c047dbaa2aaf62281f8f6e, right" },
        { "Map",            "46f61907d25145e587fbdca43d205eb4" },
        { "MoveForward",    "d0eb8c95ba2c473ebbfa43830b7a2d5a, up" },
        { "MoveBackward",   "d0eb8c95ba2c473ebbfa43830b7a2d5a, down" },
        { "MoveLeft",       "d0eb8c95ba2c473ebbfa43830b7a2d5a, left" },
        { "MoveRight",      "d0eb8c95ba2c473ebbfa43830b7a2d5a, right" },
        { "NextTool",       "b4a34bb752314ad3b8e700ac91d9ba29" },
        { "PhotoMode",      "7bc6b52a833f4a1fb77d0bf0046c692f" },
        { "PreviousTool",   "fd10859aa7e94789adb71466419aece4" },
        { "QuestLog",       "2a143ce1562b48068e0e39d05327beb1" },
        { "Quickload",      "467526fd1fa44f108be94f0b79ba243e" },
        { "Quicksave",      "f0ec29582ab64665ad5695e2a8f86998" },
        { "Reload",         "65bf40f9a9e840be8555189428991182" },
        { "Run",            "e39327b8bd5e47238739db6970ea9e49" },
        { "SwitchAmmo",     "0b2ad8201fe84f65848a902eee29397d" },
        { "TakeAll",        "7820ce082e754df9841aabc5667d7a96" },
        { "Tool0",          "08faeb8ab97744abbae4247bdb5ef523" },
        { "Tool1",          "35ef4054fa224d01b59e69f0c05350d8" },
        { "Tool2",          "8aa8e1305142459c88b8f251cf226d97" },
        { "Tool3",          "1dfa3b1a6b9d4defa8df93ee5e2ef903" },
        { "Tool4",          "1227d50be058438abaaa98606ae0de3a" },
        { "Tool5",          "aa552ef54cbf4be5839df0d729f193de" },
        { "Tool6",          "ef214f5fbc174a77b7f4885fdaa25d76" },
        { "Tool7",          "bcaaba2b3f73437cb887f80b0d5f0b4e" },
        { "Tool8",          "41ac4f89489847cc858b5c20e17c8eb4" },
        { "Tool9",          "39b4011f09ea48a28fc5210aeee1fd16" }
    };

    /// <summary>
    /// Restricts matching to bindings in the MouseKeyboard group, since only keyboard keys are
    /// migrated.
    /// </summary>
    private static readonly InputBinding m_bindingMask = InputBinding.MaskByGroup("MouseKeyboard");

    /// <summary>
    /// Read by field name from the old JSON; the rest of that file is ignored.
    /// </summary>
    [SerializeField]
    private Binding[] m_inputBinding;

    /// <summary>
    /// actionBindingIndices counts how many entries of each old action id have been consumed, so
    /// repeated entries map onto successive matching bindings. An entry that fails any lookup is
    /// skipped silently.
    /// </summary>
    public static void UpgradeBindings(string json, out InputBindingOverrideData[] inputBindings)
    {
        var optionsV1 = JsonUtility.FromJson<OptionsCompatibilityVersion1>(json);

        var asset = GlobalConfig<InputActionAsset>.Value;
        var actionBindingIndices = new Dictionary<string, int>(64, StringComparer.OrdinalIgnoreCase);
        var bindings = new List<InputBindingOverrideData>(64);
        foreach (var binding in optionsV1.m_inputBinding)
        {
            if (!TryGetKey(binding.Axis, out var key) || !TryFindAction(asset, binding.ActionId, out var inputAction, out string compositePart) || !TryGetBinding(actionBindingIndices, binding.ActionId, inputAction, compositePart, out var bind))
            {
                continue;
            }

            // Add if not the same as default
            string keyPath = key.path.Replace("/Keyboard", "<Keyboard>");
            // Key control paths have the form "/Keyboard/space", while binding paths use
            // "<Keyboard>/space", hence the rewrite before this comparison. A key equal to the
            // existing path yields no override.
            if (!bind.path.Equals(keyPath, StringComparison.OrdinalIgnoreCase))
            {
                bindings.Add(new InputBindingOverrideData(inputAction, bind, keyPath));
            }
        }

        // Yields null rather than an empty array when nothing differs.
        inputBindings = bindings.Count > 0 ? bindings.ToArray() : null;
    }

    /// <summary>
    /// Walks the action's bindings in order, counting only those that match the mask and either the
    /// requested composite part or, without one, non-composite bindings. It returns the one at the
    /// stored index and records the next index. For example, a first "Jump" entry takes match 0 and
    /// stores 1, and a second takes match 1.
    /// </summary>
    private static bool TryGetBinding(Dictionary<string, int> bindingIndices, string oldActionId, InputAction action, string compositePart, out InputBinding bind)
    {
        // An action id seen for the first time starts at index 0.
        int targetIndex = bindingIndices.GetValueOrDefault(oldActionId);

        bool isComposite = !string.IsNullOrEmpty(compositePart);
        int keyIndex = 0;
        foreach (var candidate in action.bindings)
        {
            if ((isComposite
                    ? candidate.isPartOfComposite && candidate.name.Equals(compositePart, StringComparison.OrdinalIgnoreCase)
                    : !candidate.isPartOfComposite) && m_bindingMask.Matches(candidate))
            {
                if (targetIndex == keyIndex++)
                {
                    bindingIndices[oldActionId] = keyIndex;
                    bind = candidate;
                    return true;
                }
            }
        }

        bind = default;
        return false;
    }

    /// <summary>
    /// Only entries for the button device are considered. The old key code is converted to an Input
    /// System key and resolved on the current keyboard.
    /// </summary>
    private static bool TryGetKey(Binding.BindAxis axis, out KeyControl control)
    {
        if (axis.Device == Binding.DeviceButton)
        {
            var key = ((KeyCode)axis.ButtonOrAxis).ToKey();
            if (key != Key.None)
            {
                control = Keyboard.current[key];
                return control != null;
            }
        }

        control = null;
        return false;
    }

    /// <summary>
    /// The composite part is whatever follows a comma at index 32, trimmed. A value of the form
    /// "&lt;id&gt;, left" therefore gives "left", and a bare id gives null.
    /// </summary>
    private static bool TryFindAction(InputActionAsset asset, string actionId, out InputAction action, out string compositePart)
    {
        if (m_actionIdToGuid.TryGetValue(actionId, out string guidString) && GUID.TryParse(guidString, out GUID guid))
        {
            foreach (var map in asset.actionMaps)
            {
                foreach (var candidate in map.actions)
                {
                    if (candidate.id == (Guid)guid)
                    {
                        action = candidate;
                        compositePart = guidString.Length > 33 && guidString[32] == ',' ? guidString.Substring(33).Trim() : null;
                        return true;
                    }
                }
            }
        }

        action = default;
        compositePart = default;
        return false;
    }

    /// <summary>
    /// Only ActionId and Axis are read during the upgrade; the other fields are kept for the old
    /// format's shape.
    /// </summary>
    [Serializable]
    public struct Binding
    {
        public const byte DeviceNone = 0;
        public const byte DeviceButton = 1;
        public const byte DeviceMouseAxis = 2;
        public const byte DeviceJoystickAxis = 3;
        /// <summary>
        /// Bit 3 (value 8) of Flags, which IsFixed tests.
        /// </summary>
        public const byte FixedFlag = (1 << 3);

        /// <summary>
        /// Key codes from this value onward index m_extendedNames in order, so 1024 is "+Scroll"
        /// and 1027 is "-Axis 0".
        /// </summary>
        public static readonly int ExtendedStart = 1024;
        private static readonly string[] m_extendedNames =
        {
                "+Scroll", "-Scroll",
                "+Axis 0", "-Axis 0",
                "+Axis 1", "-Axis 1",
                "+Axis 2", "-Axis 2",
                "+Axis 3", "-Axis 3",
                "+Axis 4", "-Axis 4",
                "+Axis 5", "-Axis 5",
                "+Axis 6", "-Axis 6",
                "+Axis 7", "-Axis 7"
        };

        public string ActionId;

        public BindAxis Axis;

        public float Multiplier;

        public float DeadZone;

        public byte Flags;

        public bool IsFixed => (Flags & FixedFlag) != 0;

        public override string ToString()
        {
            return ActionId + ": " + BindToString(Axis.Device, Axis.ButtonOrAxis);
        }

        /// <summary>
        /// For mouse axes, codes 0 to 2 have fixed names and anything higher is shown as "M-Axis
        /// n". An unknown device gives an empty string.
        /// </summary>
        public static string BindToString(byte device, ushort buttonOrAxis)
        {
            string output;
            switch (device)
            {
                case DeviceButton: output = ExtendedCodeToString((KeyCode)buttonOrAxis); break;
                case DeviceMouseAxis:
                    switch (buttonOrAxis)
                    {
                        case 0: output = "Mouse X"; break;
                        case 1: output = "Mouse Y"; break;
                        case 2: output = "Wheel"; break;
                        default: output = string.Format("M-Axis {0}", buttonOrAxis); break;
                    }
                    break;
                case DeviceJoystickAxis:
                    output = string.Format("Axis {0}", buttonOrAxis);
                    break;
                default:
                    output = string.Empty;
                    break;
            }

            return output;
        }

        /// <summary>
        /// The 18 names cover codes 1024 to 1041, so 1041 is "-Axis 7". Codes outside that range
        /// fall back to the KeyCode enum name.
        /// </summary>
        public static string ExtendedCodeToString(KeyCode code)
        {
            var keyCodeValue = (int)code;
            return keyCodeValue < ExtendedStart || keyCodeValue >= (ExtendedStart + m_extendedNames.Length)
                ? code.ToString()
                : m_extendedNames[keyCodeValue - ExtendedStart];
        }

        /// <summary>
        /// Device decides whether ButtonOrAxis holds a key code or an axis number.
        /// </summary>
        [Serializable]
        public struct BindAxis
        {
            public ushort ButtonOrAxis;

            public byte Device;
        }
    }
}
