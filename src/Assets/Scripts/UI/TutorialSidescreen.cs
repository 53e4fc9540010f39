using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Video;

/// <summary>
/// Tutorial definition for side screen.
/// </summary>
[Serializable]
public class SidescreenTutorial : Definition
{
    [LocalizedStringFormat("tutorial.sidescreen.item.{0}.title", "Tutorial title")]
    public LocalizedString Title;
    
    [LocalizedStringFormat("tutorial.sidescreen.item.{0}.text", "Tutorial text", 9)]
    public LocalizedString Text;
    
    public VideoClip Video;
    public Sprite[] Images = Array.Empty<Sprite>();
    
    [Tooltip("Associated help page")]
    public string HelpPageId;

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref Title);
        handler.Process(ref Text);
    }
}

/// <summary>
/// Tutorial for item.
/// </summary>
[CreateAssetMenu(menuName = "Tutorial Side Screen/Item Tutorial")]
public class ItemTutorial : SidescreenTutorial
{
    [NotNull]
    public ItemDefinition Item;
}
