using System.Collections.Generic;

/// <summary>Something whose texts follow the language, localized again whenever it changes.</summary>
public interface ILocalizable
{
    void Localize(LocalizationProcessor handler);
}

/// <summary>Resolves localized strings against the texts of one language.</summary>
public class LocalizationProcessor
{
    private readonly Dictionary<string, string> m_texts;

    public LocalizationProcessor(string languageCode, Dictionary<string, string> texts, bool showKeys = false)
    {
        LanguageCode = languageCode;
        m_texts = texts;
        ShowKeys = showKeys;
    }

    public string LanguageCode { get; }

    /// <summary>Debug mode for translators: every localizable string shows its key.</summary>
    public bool ShowKeys { get; }

    /// <summary>This processor writes the texts of a language into the strings it processes.</summary>
    public bool IsUpdatingStrings => m_texts != null;

    public string GetText(string id, string originalText)
    {
        if (string.IsNullOrEmpty(id) || id == LocalizedString.NotLocalizedId)
            return originalText;
        return !ShowKeys && m_texts.TryGetValue(id, out var text) ? text : id;
    }

    public void Process(ref LocalizedString text) => text.SetLocalizedText(GetText(text.Id, text.OriginalText));

    /// <summary>Localizes a plain string; true when its localized text changed.</summary>
    public bool Process(string id, string originalText, string comment, ref string localizedText)
    {
        var text = GetText(id, originalText);
        if (text == localizedText)
            return false;
        localizedText = text;
        return true;
    }
}
