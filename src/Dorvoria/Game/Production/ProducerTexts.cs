/*
 * Holds the localizable composite format strings of a producer's window as an asset; Localize
 * passes each of the five fields by reference to the processor, so a field added here also needs
 * its own Process call.
 */
using UnityEngine;

/// <summary>Texts of a producer's window: recipe titles, inputs and stats.</summary>
[CreateAssetMenu(menuName = "Game/Producer texts")]
public class ProducerTexts : LocalizedScriptableObject
{
    public LocalizedString TitleFormat = "{0}";
    public LocalizedString TitleFormatAmount = "{0} ({1}x)";
    public LocalizedString StatFormat = "{0}: {1}";
    public LocalizedString InputFormat = "{0}x {1}";
    public LocalizedString InputAvailableFormat = " ({0} available)";

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref TitleFormat);
        handler.Process(ref TitleFormatAmount);
        handler.Process(ref StatFormat);
        handler.Process(ref InputFormat);
        handler.Process(ref InputAvailableFormat);
    }
}
