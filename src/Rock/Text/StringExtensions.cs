using System.Text;
using UnityEngine;

// Display forms of strings; tests on strings that may be null.
public static class StringExtensions
{
    private static readonly GUIContent s_tempContent = new GUIContent(string.Empty);

    // "m_maxDistance" -> "Max Distance": drops the m_, _ and k prefixes and puts spaces between the words.
    public static string NicifyName(this string name)
    {
        int start = name.StartsWith("m_") ? 2 : name.StartsWith("_") ? 1 : name.Length > 1 && name[0] == 'k' && char.IsUpper(name[1]) ? 1 : 0;
        var result = new StringBuilder(name.Length + 4);
        for (int i = start; i < name.Length; i++)
        {
            char c = name[i];
            if (c == '_')
                c = ' ';
            else if (result.Length > 0 && char.IsUpper(c) && (char.IsLower(name[i - 1]) || char.IsDigit(name[i - 1]) || i + 1 < name.Length && char.IsLower(name[i + 1]) && char.IsUpper(name[i - 1])))
                result.Append(' ');
            result.Append(result.Length == 0 ? char.ToUpperInvariant(c) : c);
        }
        return result.ToString();
    }

    // A GUI content shared by every call, holding the text (valid until the next call).
    public static GUIContent GetTempContent(this string text)
    {
        s_tempContent.text = text;
        s_tempContent.image = null;
        return s_tempContent;
    }

    public static bool IsNullOrWhiteSpace(this string text) => string.IsNullOrWhiteSpace(text);
}
