/*
 * A Unity asset holding a quest's presentation data: localized name and description, icons, and
 * intro and outro video clips. The localization properties can be reassigned, while the other data
 * is exposed read-only. Localize lets a processor rewrite both localized strings in place, and
 * GenerateIds, shown as an inspector button, runs the base class's localization info generation.
 */
using System;
using UnityEngine;
using UnityEngine.Video;
using Object = UnityEngine.Object;

[CreateAssetMenu(menuName = "Quests/Quest description")]
public class QuestDescription : LocalizedScriptableObject
{
    /// <summary>
    /// The key pattern has one placeholder filled in by the localization tooling rather than in
    /// this class.
    /// </summary>
    [SerializeField, Tooltip("UI Name"), LocalizedStringFormat("quest.{0}.name", "Quest name")]
    private LocalizedString m_name = LocalizedString.Null;
    [SerializeField, Tooltip("UI Description"), LocalizedStringFormat("quest.{0}.desc", "Quest description, when taking quest", 9)]
    private LocalizedString m_description = LocalizedString.Null;

    /// <summary>
    /// These rely on an implicit conversion from LocalizedString to string.
    /// </summary>
    public string Name => m_name;
    public string Description => m_description;
    public LocalizedString NameLocalization { get => m_name; set => m_name = value;}
    public LocalizedString DescriptionLocalization { get => m_description; set => m_description = value;}

    [SerializeField, Tooltip("UI icon")]
    private Sprite m_icon;
    [SerializeField, Tooltip("Group icon, visible next to quest title in Quest screens")]
    private Sprite m_groupIcon;
    [SerializeField]
    private VideoClip m_intro;
    [SerializeField]
    private VideoClip m_outro;
    /// <summary>
    /// Starts as an empty array instead of null, matching the NotNull marker.
    /// </summary>
    [NotNull, SerializeField, Tooltip("Icons visible in Quest screen")]
    private Sprite[] m_descriptionIcons = EmptyArray<Sprite>.Value;

    public Sprite Icon => m_icon;
    public Sprite GroupIcon => m_groupIcon;
    public VideoClip Intro => m_intro;
    public VideoClip Outro => m_outro;
    public ArrayReader<Sprite> DescriptionIcons => m_descriptionIcons;

    protected override void Localize(LocalizationProcessor handler)
    {
        // Passing by ref lets the processor replace the stored field, not just a copy.
        handler.Process(ref m_name);
        handler.Process(ref m_description);
    }

    [FixedSpace, Button(ButtonFlags.MiddleAlign)]
    public void GenerateIds()
    {
        GenerateLocalizationInfo();
    }
}
