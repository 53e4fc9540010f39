using System.Text;

// Hash of a text, to update a label only when its text has changed.
public struct TextHash
{
    public static readonly TextHash MaxValue = new TextHash { Value = ulong.MaxValue };

    public ulong Value;

    public static TextHash Calculate(StringBuilder text)
    {
        ulong hash = 14695981039346656037ul;
        for (int i = 0; i < text.Length; i++) hash = (hash ^ text[i]) * 1099511628211ul;
        return new TextHash { Value = hash == ulong.MaxValue ? 0 : hash };
    }

    // Stores the hash of the text; true when it differs from the one stored before.
    public bool HasChanged(StringBuilder text)
    {
        var hash = Calculate(text);
        if (hash.Value == Value) return false;
        Value = hash.Value;
        return true;
    }
}

// Keeps the lines of a text split (a localized text holding several texts, one a line).
public class SplitCache
{
    private readonly char m_separator;
    private string m_text;
    private string[] m_parts = EmptyArray<string>.Value;

    public SplitCache(char separator) { m_separator = separator; }

    public static SplitCache NewLineSplit => new SplitCache('\n');

    // Part 'index' of the text, or 'defaultValue' when the text has no such part or it is empty.
    public string GetPart(string text, int index, string defaultValue)
    {
        if (!ReferenceEquals(text, m_text))
        {
            m_text = text;
            m_parts = string.IsNullOrEmpty(text) ? EmptyArray<string>.Value : text.Split(m_separator);
            for (int i = 0; i < m_parts.Length; i++) m_parts[i] = m_parts[i].TrimEnd('\r');
        }
        return index < m_parts.Length && m_parts[index].Length > 0 ? m_parts[index] : defaultValue;
    }
}
