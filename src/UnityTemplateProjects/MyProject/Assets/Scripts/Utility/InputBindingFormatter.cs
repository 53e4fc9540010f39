using System;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

[CreateAssetMenu(menuName = "InputBindingFormatter")]
public class InputBindingFormatter : InputBindingDefinitionCollection
{
    [LocalizedStringFormat("input.basejoin", "Join string for input binding formatter")]
    public LocalizedString BindingJoin = DefaultStrings.Join;
    [LocalizedStringFormat("input.lastJoin", "Last join string for input binding formatter")]
    public LocalizedString BindingLastJoin = DefaultStrings.LastJoin;
    [LocalizedStringFormat("input.format", "Format string for input binding formatter, 0 - key name")]
    public LocalizedString BindingFormat = DefaultStrings.InputFormat;
    [LocalizedStringFormat("input.missingFormat", "Format string for input binding formatter when there's no binding, 0 - action name")]
    public LocalizedString BindingMissingFormat = DefaultStrings.MissingInputFormat;

    public static readonly Strings DefaultStrings = new Strings()
    {
        Join = ", ",
        LastJoin = " or ",
        InputFormat = "{0}",
        MissingInputFormat = "[Unbound input '{0}']"
    };

    public string CompositeSeparator = " ";

    /// <summary>
    /// Holds the localization version these strings were last updated for, so that GetStrings can
    /// refresh them lazily whenever the manager's version moves on.
    /// </summary>
    private int m_localizationVersion;

    public struct Strings
    {
        public string Join;
        public string LastJoin;
        public string InputFormat;
        public string MissingInputFormat;
    }

    public Strings GetStrings()
    {
        // Re-localizes only when the manager's version differs from the one recorded here, so
        // repeated calls between language changes just copy the current field values.
        if (m_localizationVersion != LocalizationManager.Version)
        {
            LocalizationManager.Localize(this);
        }
        return new Strings()
        {
            Join = BindingJoin,
            LastJoin = BindingLastJoin,
            InputFormat = BindingFormat,
            MissingInputFormat = BindingMissingFormat,
        };
    }

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref BindingJoin);
        handler.Process(ref BindingLastJoin);
        handler.Process(ref BindingFormat);
        handler.Process(ref BindingMissingFormat);
        // The version is recorded only on passes that actually update strings, so a pass that only
        // visits the fields does not mark stale text as current.
        if (handler.IsUpdatingStrings)
        {
            m_localizationVersion = LocalizationManager.Version;
        }
    }


    /// <summary>
    /// For a composite binding, describes the parts that directly follow it rather than the
    /// composite entry itself; any other binding goes to FormatSingle.
    /// </summary>
    public void Format(ReadOnlyArray<InputBinding> bindings, int bindingIndex, StringBuilder result, InputBindingFormatFlags flags = InputBindingFormatFlags.None, string compositeSeparator = null)
    {
        InputBinding chosenBinding = bindings[bindingIndex];
        if (chosenBinding.isComposite)
        {
            // Starts empty so the separator is written only between parts. For example, if parts
            // W, S and D follow and D has no description, the result is "W S".
            var sep = "";
            // A null argument falls back to the asset's CompositeSeparator field, while an empty
            // string is kept as given.
            if (compositeSeparator == null)
                compositeSeparator = CompositeSeparator;
            for (var i = bindingIndex + 1; i < bindings.Count; i++)
            {
                var binding = bindings[i];
                // Part bindings sit contiguously after their composite, so the first non-part
                // binding ends the scan.
                if (!binding.isPartOfComposite)
                    break;
                // Parts without a description are skipped entirely and add no separator.
                if (TryGetDescription(binding, out var _, out var description, out var _))
                {
                    result.Append(sep);
                    AppendBindingDescription(result, flags, description);
                    sep = compositeSeparator;
                }
            }

            return;
        }

        FormatSingle(chosenBinding, result, flags);
    }

    public void FormatSingle(in InputBinding binding, StringBuilder result, InputBindingFormatFlags flags = InputBindingFormatFlags.None)
    {
        // When no description is found, nothing is appended and the caller gets no indication.
        if (TryGetDescription(in binding, out _, out var description, out _))
        {
            AppendBindingDescription(result, flags, description);
        }
    }

    private static void AppendBindingDescription(StringBuilder result, InputBindingFormatFlags flags, InputBindingDescription desc)
    {
        // A sprite takes precedence over text, so the Short flag has no effect on sprite
        // descriptions.
        if (!string.IsNullOrEmpty(desc.Sprite))
        {
            AppendSprite(result, desc.Sprite);
            return;
        }

        var name = (flags & InputBindingFormatFlags.Short) != 0 ? desc.ShortDisplayName : desc.DisplayName;
        result.Append(name);
    }

    private static StringBuilder AppendSprite(StringBuilder stringBuilder, string spriteName)
    {
        // Writes a rich-text sprite tag with the name in quotes.
        return stringBuilder.Append("<sprite name=\"").Append(spriteName).Append("\">");
    }
}

public struct InputBindingSubformat : IFormattableValue
{
    public const char ShortFlag = 'S';


    public readonly InputBinding Binding;

    public InputBindingSubformat(InputBinding binding)
    {
        Binding = binding;
    }

    public void Write(FormatArgs format, StringBuilder result)
    {
        var flags = InputBindingFormatFlags.None
                    | (format.Raw.IndexOf(ShortFlag) >= 0 ? InputBindingFormatFlags.Short : InputBindingFormatFlags.None)
                    ;
        // Uses the globally configured formatter asset, and writes a single binding without the
        // join strings.
        GlobalConfig<InputBindingFormatter>.Value.FormatSingle(in Binding, result, flags);
    }
}
