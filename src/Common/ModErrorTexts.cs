/// <summary>
/// Localized texts for each ModLoadError value, using the shared enum-text behavior.
/// </summary>
public class ModErrorTexts : LocalizedEnumTexts<ModLoadError>
{
}
