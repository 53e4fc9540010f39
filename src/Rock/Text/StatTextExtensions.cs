using System.Text;
using TMPro;

// Item stat values in TextMeshPro labels, beside TextFormatExtensions' formatted texts.
public static class StatTextExtensions
{
    private static readonly StringBuilder m_builder = new StringBuilder(64);

    /// <summary>The value as the stat (an item property) writes it: its formatter or its number format.</summary>
    public static TMP_Text SetStatFormat(this TMP_Text text, Property stat, PropertyValue value)
    {
        stat.Format(value, null, m_builder.Clear());
        if (text != null) text.SetText(m_builder);
        return text;
    }
}
