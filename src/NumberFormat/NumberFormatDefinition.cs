/*
 * Asset holding localizable format strings for abbreviated thousands and millions, item stat
 * lines, item titles and UI highlighting, each with a default pattern. The attributes give each
 * string an id pattern and a description. Localize passes all six strings by reference to the
 * processor, so their localized values replace the defaults.
 */
using UnityEngine;
using Rock.Localization;

[CreateAssetMenu(menuName = "Game/Number formats")]
public class NumberFormatDefinition : LocalizedScriptableObject
{
    [LocalizedStringFormat("Formatting.{0}.Thousand", "Thousand formatting")]
    public LocalizedString ThousandFormat = "{0}K";

    [LocalizedStringFormat("Formatting.{0}.Million", "Million formatting")]
    public LocalizedString MillionFormat = "{0}M";

    [LocalizedStringFormat("Formatting.{0}.ItemStat", "Item stat format, {{0}} - stat name, {{1}} - stat value")]
    public LocalizedString ItemStatFormat = "{0}: {1}";

    [LocalizedStringFormat("Formatting.{0}.ItemTitleFormat", "Item title format, {{0}} - item name")]
    public LocalizedString ItemTitleFormat = "{0}";

    [LocalizedStringFormat("Formatting.{0}.ItemTitleAmountFormat", "Item title format, {{0}} - item name, {{1}} - item amount")]
    public LocalizedString ItemTitleAmountFormat = "{0} ({1})";

    /// <summary>
    /// The default wraps the text in a rich-text color tag, so "Iron" becomes
    /// &lt;color=#FFA731&gt;Iron&lt;/color&gt;.
    /// </summary>
    [LocalizedStringFormat("Formatting.{0}.HighlightFormat", "Highlight format for UI, {{0}} - text")]
    public LocalizedString HighlightFormat = "<color=#FFA731>{0}</color>";

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref ThousandFormat);
        handler.Process(ref MillionFormat);
        handler.Process(ref ItemStatFormat);
        handler.Process(ref ItemTitleFormat);
        handler.Process(ref ItemTitleAmountFormat);
        handler.Process(ref HighlightFormat);
    }

}
