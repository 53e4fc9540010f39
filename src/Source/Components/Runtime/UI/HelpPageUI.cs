/*
 * Provides the building blocks of the help screen: objects that name a help command and title,
 * localized page groups, pages whose sections are switched on by id, and the list's group and item
 * views. A page's group comes from its serialized field or, when that is unset, from the nearest
 * parent group, which is then cached. EnableSections never hides a section, so callers clear a
 * page with DisableSections before enabling the unlocked ids. The list views only hold references,
 * apart from the unread count, which also updates its label and mark.
 */
using System;
using System.Collections.Generic;
using Rock.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Object with a help page: the command opening it and the title shown when the player points at it.</summary>
public interface IHelpProvider
{
    string HelpCommand { get; }
    string HelpTitle { get; }
}

/// <summary>Group of help pages in the help screen's page list.</summary>
public class HelpPageGroup : MonoBehaviour
{
    [SerializeField] private LocalizedString m_groupName = LocalizedString.Null;

    /// <summary>
    /// The localization processor is queried on every read with the stored id and original text;
    /// nothing is cached here.
    /// </summary>
    public string GroupName => LocalizationManager.Processor.GetText(m_groupName.Id, m_groupName.OriginalText);
}

/// <summary>Page of the help screen, made of sections that are shown once the player has unlocked them.</summary>
public class HelpPageUI : MonoBehaviour
{
    /// <summary>
    /// Pairs a section id with the object shown for it; Section may be unset, and SetActive then
    /// does nothing.
    /// </summary>
    [Serializable]
    public struct Element
    {
        public string Id;
        public GameObject Section;
    }

    [NotNull, SerializeField] private string m_pageId;
    [SerializeField] private LocalizedString m_pageName = LocalizedString.Null;
    [SerializeField] private Sprite m_pageIcon;
    [SerializeField, Tooltip("Group in the page list, else the group above the page")] private HelpPageGroup m_group;
    [SerializeField, Tooltip("Page shown even when not unlocked")] private bool m_alwaysEnabled;
    [SerializeField, Tooltip("Section shown even when not unlocked")] private string m_alwaysEnabledSection;
    [SerializeField] private Element[] m_sections = EmptyArray<Element>.Value;

    public string PageId => m_pageId;
    public string PageName => LocalizationManager.Processor.GetText(m_pageName.Id, m_pageName.OriginalText);
    public Sprite PageIcon => m_pageIcon;
    /// <summary>
    /// Searches parents including inactive ones and stores the hit, so later reads skip the search;
    /// Unity's null check also treats a destroyed group as missing, and when no parent group exists
    /// the search runs again on each read.
    /// </summary>
    public HelpPageGroup Group => m_group != null ? m_group : m_group = GetComponentInParent<HelpPageGroup>(true);
    public bool AlwaysEnabled => m_alwaysEnabled;
    public string AlwaysEnabledSection => m_alwaysEnabledSection;
    public IReadOnlyList<Element> Sections => m_sections;

    public int FindSectionIndex(StringSpan sectionId)
    {
        // Linear scan with exact id comparison; with duplicate ids the first one wins, and -1
        // means no match.
        for (int i = 0; i < m_sections.Length; i++)
        {
            if (sectionId == m_sections[i].Id)
                return i;
        }
        return -1;
    }

    public bool TryGetSection(StringSpan sectionId, out Element section)
    {
        int index = FindSectionIndex(sectionId);
        // On a miss the section is default, with both Id and Section null.
        section = index >= 0 ? m_sections[index] : default;
        return index >= 0;
    }

    public void DisableSections()
    {
        foreach (var section in m_sections)
            SetActive(section, false);
    }

    /// <summary>
    /// Every section with a matching id is shown, so duplicates all appear; sections with other ids
    /// keep their current state.
    /// </summary>
    public void EnableSections(StringSpan sectionId)
    {
        foreach (var section in m_sections)
        {
            if (sectionId == section.Id)
                SetActive(section, true);
        }
    }

    private static void SetActive(Element section, bool active)
    {
        if (section.Section != null)
            section.Section.SetActive(active);
    }
}

/// <summary>Group of the help screen's page list: a toggle opening its page items, with the count of unread pages.</summary>
public class HelpListGroupUi : MonoBehaviour
{
    [NotNull, SerializeField] private TMP_Text m_label;
    [NotNull, SerializeField] private GameObject m_itemContainer;
    [NotNull, SerializeField] private Toggle m_toggle;
    /// <summary>
    /// Both unread views are optional, and the setter skips whichever is unassigned.
    /// </summary>
    [SerializeField] private TMP_Text m_unreadCount;
    [SerializeField] private GameObject m_unreadMark;

    private int m_unread;

    public TMP_Text Label => m_label;
    public GameObject ItemContainer => m_itemContainer;
    public Toggle Toggle => m_toggle;

    public int UnreadCount
    {
        get => m_unread;
        set
        {
            m_unread = value;
            // Zero or a negative count shows empty text and hides the mark; for example, 3 shows
            // "3" and activates the mark, while -1 is stored but shows nothing.
            if (m_unreadCount != null)
                m_unreadCount.text = value > 0 ? value.ToString() : string.Empty;
            if (m_unreadMark != null)
                m_unreadMark.SetActive(value > 0);
        }
    }
}

/// <summary>Page item of the help screen's page list.</summary>
public class HelpListElementUi : MonoBehaviour
{
    [NotNull, SerializeField] private TMP_Text m_label;
    [NotNull, SerializeField] private Toggle m_toggle;
    [NotNull, SerializeField] private GameObject m_unreadMark;

    public TMP_Text Label => m_label;
    public Toggle Toggle => m_toggle;
    public GameObject UnreadMark => m_unreadMark;
}
