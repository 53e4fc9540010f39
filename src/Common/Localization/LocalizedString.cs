using System;
using System.Text;
using UnityEngine;

namespace Rock.Localization { }

/// <summary>Text shown to the player: a key into the language data, the original text and a comment for translators.</summary>
[Serializable]
public struct LocalizedString
{
    public const string NotLocalizedId = ".";
    public const string MissingLocalizationText = "<missing localization>";

    public static readonly LocalizedString Null = default;
    public static readonly LocalizedString Empty = new LocalizedString(string.Empty);

    [SerializeField] private string m_id;
    [SerializeField] private string m_text;
    [SerializeField] private string m_comment;
    [NonSerialized] private string m_localizedText;

    public LocalizedString(string text) : this(null, text, null) { }

    public LocalizedString(string id, string text, string comment, string localizedText = null)
    {
        m_id = id;
        m_text = text;
        m_comment = comment;
        m_localizedText = localizedText;
    }

    public string Id => m_id;
    public string OriginalText => m_text;
    public bool IsLocalizable => !string.IsNullOrEmpty(m_id) && m_id != NotLocalizedId;

    /// <summary>Text in the current language; a string with a key that was never localized shows <see cref="MissingLocalizationText"/>.</summary>
    public string Text => m_localizedText ?? (IsLocalizable ? MissingLocalizationText : m_text);

    public bool HasText => !string.IsNullOrEmpty(m_localizedText ?? m_text);

    /// <summary>In the editor (not playing) nothing is localized: the original text is shown there.</summary>
    public string GetEditorSafeText() => Application.isPlaying ? Text : m_text;

    internal void SetLocalizedText(string text) => m_localizedText = text;

    public SubformatStringSpan CreateSubformat() => new SubformatStringSpan(Text);

    public override string ToString() => Text;

    public static implicit operator LocalizedString(string text) => new LocalizedString(text);
    public static implicit operator string(LocalizedString text) => text.Text;
}
