using System;

/// <summary>How the arguments of a localized format string are written.</summary>
public enum StringFormattingType
{
    None,
    Text,
}

/// <summary>Describes a localized string field: the key format ({0} is the asset name), the translators' comment, its lines.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class LocalizedStringFormatAttribute : Attribute
{
    public enum DefaultArgsRule
    {
        None,
        Name,
    }

    public readonly string Format;
    public readonly string Description;
    public readonly int Lines = 1;
    public readonly bool RichText = true;
    public readonly StringFormattingType FormattingType;
    public readonly DefaultArgsRule ArgsRule;

    public LocalizedStringFormatAttribute() { }
    public LocalizedStringFormatAttribute(int lines) => Lines = lines;
    public LocalizedStringFormatAttribute(StringFormattingType formattingType) => FormattingType = formattingType;
    public LocalizedStringFormatAttribute(DefaultArgsRule argsRule) => ArgsRule = argsRule;
    public LocalizedStringFormatAttribute(string format, string description, bool richText) : this(format, description, 1, richText) { }

    public LocalizedStringFormatAttribute(string format, string description, int lines = 1, bool richText = true)
    {
        Format = format;
        Description = description;
        Lines = lines;
        RichText = richText;
    }
}
