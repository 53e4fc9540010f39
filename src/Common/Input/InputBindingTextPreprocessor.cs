/*
 * Shares four instances, one for each combination of multiple and short, which turn an action's
 * bindings into hint text for the current hint device. GetBinding caches one result per action and
 * clears the cache whenever TextPreProcessing.Version changes. Format keeps the bindings of the
 * hint control scheme, formats each one, wraps it in InputFormat and joins the pieces.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine.InputSystem;

/// <summary>Bindings of input actions as text for the device of the hints, one or all of them, full or short.</summary>
public class InputBindingTextPreprocessor
{
    public const string KeyboardMouseSchema = "Keyboard&Mouse";
    public const string GamepadSchema = "Gamepad";

    public struct ActionInfo
    {
        public string Text;
        /// <summary>Bindings written; 0 when the action has none for the device (Text then tells it is unbound).</summary>
        public int Count;
    }

    private static readonly InputBindingTextPreprocessor[] s_instances = new InputBindingTextPreprocessor[4];

    private readonly bool m_multiple;
    private readonly bool m_short;
    private readonly Dictionary<InputAction, ActionInfo> m_cache = new Dictionary<InputAction, ActionInfo>();
    private readonly List<string> m_texts = new List<string>(4);
    private readonly StringBuilder m_builder = new StringBuilder(64);
    private int m_version = -1;

    private InputBindingTextPreprocessor(bool multiple, bool shortNames)
    {
        m_multiple = multiple;
        m_short = shortNames;
    }

    public static InputHintMode GlobalHintMode
    {
        get
        {
            var mode = Options.Instance.InputHints;
            if (mode != InputHintMode.Auto)
                return mode;
            // In Auto the hints follow the active device: a gamepad gives Controller, and anything
            // else gives MouseKeyboard.
            return ActiveInputDevice.CurrentDevice is Gamepad ? InputHintMode.Controller : InputHintMode.MouseKeyboard;
        }
    }

    public static string HintInputSchema => GlobalHintMode == InputHintMode.Controller ? GamepadSchema : KeyboardMouseSchema;

    public static InputBindingTextPreprocessor ShortInput => Get(false, true);

    public static InputBindingTextPreprocessor Get(bool multiple, bool shortNames)
    {
        // Multiple adds 2 and short adds 1; for example, multiple with short names uses slot 3.
        int index = (multiple ? 2 : 0) + (shortNames ? 1 : 0);
        return s_instances[index] ??= new InputBindingTextPreprocessor(multiple, shortNames);
    }

    public InputBindingFormatter Formatter => GlobalConfig<InputBindingFormatter>.Value;

    public ActionInfo GetBinding(InputAction action)
    {
        if (action == null)
            return default;
        if (m_version != TextPreProcessing.Version)
        {
            m_cache.Clear();
            m_version = TextPreProcessing.Version;
        }
        if (!m_cache.TryGetValue(action, out var info))
            m_cache[action] = info = Format(action);
        return info;
    }

    private ActionInfo Format(InputAction action)
    {
        var formatter = Formatter;
        var strings = formatter.GetStrings();
        var schema = HintInputSchema;
        var bindings = action.bindings;
        m_texts.Clear();
        // Without m_multiple the loop stops after the first binding that produced text.
        for (int i = 0; i < bindings.Count && (m_multiple || m_texts.Count == 0); i++)
        {
            var binding = bindings[i];
            // A composite is matched by the groups of the binding after it, its first part.
            var groups = binding.isComposite && i + 1 < bindings.Count ? bindings[i + 1].groups : binding.groups;
            // Composite parts are skipped here; groups is a string, so this is a substring test.
            if (binding.isPartOfComposite || groups == null || !groups.Contains(schema))
                continue;
            formatter.Format(bindings, i, m_builder.Clear(), m_short ? InputBindingFormatFlags.Short : InputBindingFormatFlags.None);
            // A binding the formatter writes nothing for is left out.
            if (m_builder.Length > 0)
                m_texts.Add(string.Format(strings.InputFormat, m_builder));
        }

        if (m_texts.Count == 0)
            return new ActionInfo { Text = string.Format(strings.MissingInputFormat, action.name) };

        m_builder.Clear();
        for (int i = 0; i < m_texts.Count; i++)
        {
            if (i > 0)
                m_builder.Append(i == m_texts.Count - 1 ? strings.LastJoin : strings.Join);
            m_builder.Append(m_texts[i]);
        }
        return new ActionInfo { Text = m_builder.ToString(), Count = m_texts.Count };
    }
}
