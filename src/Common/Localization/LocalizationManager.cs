/*
 * Holds the current language as a LocalizationProcessor and localizes every registered target
 * again when it changes. The processor is loaded lazily from the default language on first use.
 * SetLanguage replaces it, bumps Version and pushes it to each registered ILocalizable, dropping
 * targets whose Unity object was destroyed. Language files are JSON dictionaries of key to text,
 * one per language code, and a missing file falls back to the default language.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>The game's languages (a JSON file of key/text pairs each, in StreamingAssets/Localization) and their localizable objects.</summary>
public static class LocalizationManager
{
    public const string DefaultLanguageCode = "en";
    public const string LanguageNameId = "language.name";
    public const string LocalizedNameId = "language.localizedName";

    public struct LanguageInfo
    {
        public string LanguageName;
        public string LocalizedName;
    }

    private static readonly List<ILocalizable> s_targets = new List<ILocalizable>(256);
    private static Dictionary<string, LanguageInfo> s_languages;
    private static LocalizationProcessor s_processor;
    private static bool s_enableDebug;

    public static string Folder => Path.Combine(Application.streamingAssetsPath, "Localization");

    /// <summary>Changes whenever the texts change, for caches of localized texts.</summary>
    public static int Version { get; private set; }

    /// <summary>
    /// First access loads the default language; later SetLanguage calls replace it.
    /// </summary>
    public static LocalizationProcessor Processor => s_processor ??= Load(DefaultLanguageCode);

    public static string CurrentLanguage => Processor.LanguageCode;

    /// <summary>
    /// Scanned once on first access and cached, so files added later are not listed.
    /// </summary>
    public static IReadOnlyDictionary<string, LanguageInfo> Languages => s_languages ??= FindLanguages();

    public static bool EnableDebug
    {
        get => s_enableDebug;
        set
        {
            if (s_enableDebug == value)
                return;
            s_enableDebug = value;
            // Reloads the current language so the new processor carries the show-keys flag, and
            // every target is localized again.
            SetLanguage(CurrentLanguage);
        }
    }

    public static void SetLanguage(string languageCode)
    {
        s_processor = Load(languageCode);
        Version++;
        // Iterates a copy so entries can be removed, or targets registered, during the loop.
        foreach (var target in s_targets.ToArray())
        {
            // A destroyed Unity object compares equal to null while the reference is still held,
            // so it is dropped here instead of being localized.
            if (target is Object obj && obj == null)
                s_targets.Remove(target);
            else
                target.Localize(s_processor);
        }
    }

    public static void Localize(this ILocalizable target) => target.Localize(Processor);

    /// <summary>Localizes the target now and again on each change of language.</summary>
    public static void Register(ILocalizable target)
    {
        // A duplicate registration is ignored, but the target is still localized again now.
        if (!s_targets.Contains(target))
            s_targets.Add(target);
        Localize(target);
    }

    public static void Unregister(ILocalizable target) => s_targets.Remove(target);

    private static Dictionary<string, string> ReadTexts(string languageCode)
    {
        var path = Path.Combine(Folder, languageCode + ".json");
        return File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : null;
    }

    private static LocalizationProcessor Load(string languageCode)
    {
        var texts = string.IsNullOrEmpty(languageCode) ? null : ReadTexts(languageCode);
        // A null or empty code, or a missing file, falls back to the default language with a
        // warning. If the default file itself is missing, the processor gets an empty dictionary
        // and GetText returns each key as its text.
        if (texts == null && languageCode != DefaultLanguageCode)
        {
            Debug.LogWarning($"Language '{languageCode}' not found, using '{DefaultLanguageCode}'");
            return Load(DefaultLanguageCode);
        }
        return new LocalizationProcessor(languageCode, texts ?? new Dictionary<string, string>(), s_enableDebug);
    }

    private static Dictionary<string, LanguageInfo> FindLanguages()
    {
        if (!Directory.Exists(Folder))
            return new Dictionary<string, LanguageInfo>();
        return Directory.GetFiles(Folder, "*.json").Select(Path.GetFileNameWithoutExtension).ToDictionary(code => code, code =>
        {
            var texts = ReadTexts(code);
            // Example: de.json without language.name or language.localizedName lists as "de" for
            // both names; with only language.name set to "Deutsch", both are "Deutsch".
            var name = texts.TryGetValue(LanguageNameId, out var n) ? n : code;
            return new LanguageInfo { LanguageName = name, LocalizedName = texts.TryGetValue(LocalizedNameId, out var l) ? l : name };
        });
    }
}
