/*
 * Builds the help screen's navigation list from the HelpPageUI objects under the page container,
 * grouping list items under one group entry per HelpPageGroup. Awake creates the list items and
 * their toggle listeners. Each OnEnable then decides which pages, sections and unread marks are
 * visible, from the unlocked ids or from every page when FullHelp is set. Toggling an item or
 * calling OpenPage goes through OnPageActivated, which records browsing history, marks content
 * visited, shows the page and scrolls to the requested section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Rock.Text;
using Rock.Unity;
using Rock.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class HelpScreenUI : MonoBehaviour
{
    [NotNull][SerializeField] private GameObject m_pageList = default;
    [NotNull][SerializeField] private HelpListGroupUi m_pageListGroupTemplate = default;
    [NotNull][SerializeField] private HelpListElementUi m_pageListItemTemplate = default;
    [NotNull][SerializeField] private GameObject m_pageContainer = default;
    [NotNull][SerializeField] private TextMeshProUGUI m_title = default;
    [NotNull][SerializeField] private InputActionReference m_historyBack = default;
    [NotNull][SerializeField] private InputActionReference m_historyForward = default;
    [SerializeField] private bool m_sortGroups = true;
    [SerializeField] private bool m_sortPages = true;
    [SerializeField] private int m_historySize = 50;
    private ScrollRect m_pageScroll = default;
    /// <summary>
    /// Keyed by PageId and filled in list order by Awake; it is null before that, which OpenPage
    /// checks.
    /// </summary>
    private OrderedDictionary<StringSpan, PageInfo> m_pageData = default;
    private OrderedDictionary<StringSpan, HelpPageUI> m_pages = default;
    /// <summary>
    /// Entries are "PageId" or "PageId#SectionId", capped at m_historySize.
    /// </summary>
    private History<string> m_history = default;
    /// <summary>
    /// Number of enabled ids when OnEnable last auto-selected a page; -1 never equals a length, so
    /// the first enable with a visible page always selects one.
    /// </summary>
    private int m_count = -1;

    /// <summary>
    /// Ties a page to its group entry and list item; each loop pass in Awake declares a new one, so
    /// every toggle lambda captures its own page.
    /// </summary>
    private struct PageInfo
    {
        public HelpPageUI Page;
        public HelpListGroupUi Group;
        public HelpListElementUi Item;
        public override string ToString() => Page.PageName;
    }

    public bool CanGoBack => m_history.CanGoBack;
    public bool CanGoForward => m_history.CanGoForward;
    /// <summary>
    /// Goes through GetPages, so it works even before Awake has run.
    /// </summary>
    public OrderedDictionary<StringSpan, HelpPageUI>.Reader Pages => GetPages().Items;

    void Awake()
    {
        m_history = new History<string>(m_historySize);
        // May be null, in which case ScrollTo does nothing.
        m_pageScroll = m_pageContainer.GetComponentInParent<ScrollRect>();

        var pages = GetPages();
        m_pageData = new OrderedDictionary<StringSpan, PageInfo>(pages.Count);
        // Sorted by display name, or left in child order when sorting is off.
        var pages_sorted = m_sortPages ? pages.OrderBy(s => s.Value.PageName) : pages.AsEnumerable();
        var groups = new Dictionary<HelpPageGroup, HelpListGroupUi>();
        foreach (var s in pages_sorted)
        {
            // Group entries are created lazily, one per HelpPageGroup, in the order their first
            // page appears.
            if (!groups.TryGetValue(s.Value.Group, out var group))
            {
                group = Instantiate(m_pageListGroupTemplate, m_pageList.transform);
                group.Label.text = s.Value.Group.GroupName;
                groups.Add(s.Value.Group, group);
            }

            var info = new PageInfo()
            {
                Page = s.Value,
            };

            // Pages and items start hidden; OnEnable decides what is shown.
            info.Page.gameObject.SetActive(false);
            info.Group = group;
            info.Item = Instantiate(m_pageListItemTemplate, group.ItemContainer.transform);
            info.Item.gameObject.SetActive(false);
            // An item switched on opens its page with no section; switched off, it hides the page
            // content.
            info.Item.Toggle.onValueChanged.AddListener(v =>
            {
                OnPageActivated(info, null, v);
            });

            // Each page adds its own listener, so closing a group turns off every item in it, and
            // that hides their pages.
            info.Group.Toggle.onValueChanged.AddListener(v =>
            {
                if (!v)
                {
                    info.Item.Toggle.isOn = false;
                }
            });
            m_pageData.Add(info.Page.PageId, info);
        }

        // sort regions
        foreach (var s in m_sortGroups ? groups.OrderBy(s => s.Key.GroupName) : groups.OrderBy(s => s.Key.transform.GetSiblingIndex()))
        {
            s.Value.transform.SetAsLastSibling();
        }
    }

    void OnEnable()
    {
        StringSpan[] enablePages;
        if (DevSettings.Instance.FullHelp)
        {
            // Every page id plus every "PageId{separator}SectionId"; Union drops duplicates.
            enablePages = m_pageData.Select(s => s.Key).Union(m_pageData.SelectMany(s => s.Value.Page.Sections.Select(x => new StringSpan(string.Format("{0}{1}{2}", s.Key, Help.SectionSeparator, x.Id))))).ToArray();
        }
        else
        {
            enablePages = EnabledHelpPages.Instance.EnabledPages.ToArray();
        }

        // Ends as the last matching enabled id, or failing that the last always-enabled page.
        var pageToShow = default(PageInfo);
        foreach (var s in m_pageData)
        {
            // Groups are shared by several pages, so all of them are reset before any page turns
            // one back on.
            s.Value.Group.gameObject.SetActive(false);
            s.Value.Group.UnreadCount = 0;
        }

        foreach (var s in m_pageData)
        {
            s.Value.Item.Label.text = s.Value.Page.PageName;
            s.Value.Item.gameObject.SetActive(s.Value.Page.AlwaysEnabled);
            s.Value.Item.UnreadMark.SetActive(false);

            // Sections are reset on each enable, then the always-enabled section is restored.
            s.Value.Page.DisableSections();
            if (!string.IsNullOrEmpty(s.Value.Page.AlwaysEnabledSection))
            {
                s.Value.Page.EnableSections(s.Value.Page.AlwaysEnabledSection);
            }

            if (s.Value.Page.AlwaysEnabled)
            {
                pageToShow = s.Value;
                s.Value.Group.gameObject.SetActive(true);
            }
        }

        PlayerHelp playerHelp;
        // If the player has no PlayerHelp, no unread marks are shown.
        Player.Local.TryGetComponent(out playerHelp);
        foreach (var s in enablePages)
        {
            // Ids whose page or section no longer exists are skipped.
            if (TryGetPage(s, out var info, out var section))
            {
                if (!string.IsNullOrEmpty(section.Id))
                {
                    info.Page.EnableSections(section.Id);
                }

                // The activeSelf check adds a page to its group's unread count only once; two
                // unvisited sections of one page add 1.
                if (!info.Page.AlwaysEnabled && playerHelp != null && !playerHelp.IsVisited(s) && !info.Item.UnreadMark.activeSelf)
                {
                    info.Item.UnreadMark.SetActive(true);
                    info.Group.UnreadCount++;
                }

                info.Item.gameObject.SetActive(true);
                info.Group.gameObject.SetActive(true);
                pageToShow = info;
            }
        }

        // Auto-selects only when the number of enabled ids changed. With 5 ids the first open
        // selects the last one; reopening with 5 goes back to the current history entry; unlocking
        // a sixth jumps to it.
        if (pageToShow.Item != null && m_count != enablePages.Length)
        {
            m_count = enablePages.Length;
            pageToShow.Item.Toggle.isOn = true;
            pageToShow.Group.Toggle.isOn = true;
        }
        else if (m_history.Count > 0 && m_pageData.TryGetValue(m_history.Current, out var page))
        {
            page.Group.Toggle.isOn = true;
        }
    }

    /// <summary>
    /// Succeeds when the page exists and either no section is given or that section exists; section
    /// stays default otherwise.
    /// </summary>
    private bool TryGetPage(StringSpan pageAndSectionId, out PageInfo page, out HelpPageUI.Element section)
    {
        Help.SplitPageId(pageAndSectionId, out var pageId, out var sectionId);

        section = default;
        return m_pageData.TryGetValue(pageId, out page) &&
               (sectionId.IsEmpty || page.Page.TryGetSection(sectionId, out section));
    }

    void Update()
    {
        // If both actions trigger in the same frame, back wins.
        if (m_historyBack.action.triggered)
        {
            GoBack();
        }
        else if (m_historyForward.action.triggered)
        {
            GoForward();
        }
    }

    public void GoBack()
    {
        if (!m_history.CanGoBack) return;

        m_history.GoBack();
        Help.OpenPage(m_history.Current);
    }

    public void GoForward()
    {
        if (!m_history.CanGoForward) return;

        m_history.GoForward();
        Help.OpenPage(m_history.Current);
    }

    /// <summary>
    /// Built once from the container's direct children that have a HelpPageUI; later changes to the
    /// children are not picked up.
    /// </summary>
    private OrderedDictionary<StringSpan, HelpPageUI> GetPages()
    {
        if (m_pages == null)
        {
            m_pages = new OrderedDictionary<StringSpan, HelpPageUI>(m_pageContainer.transform.childCount);
            foreach (var child in m_pageContainer.GetChildren())
            {
                if (child.TryGetComponentSafe(out HelpPageUI page))
                {
                    m_pages.Add(page.PageId, page);
                }
            }
        }

        return m_pages;
    }

    /// <summary>
    /// Does nothing before Awake or for an unknown page id.
    /// </summary>
    public void OpenPage(StringSpan pageId, StringSpan sectionId)
    {
        if (m_pageData != null && m_pageData.TryGetValue(pageId.ToString(), out var page))
        {
            OnPageActivated(page, sectionId, true);
        }
    }

    private void ScrollTo(PageInfo page, StringSpan sectionId)
    {
        if (m_pageScroll == null) return;

        // An active section found here is scrolled to, an inactive one is left alone, and a
        // section that is not found (including an empty id) scrolls to the top.
        var sectionIndex = page.Page.FindSectionIndex(sectionId.ToString());
        if (sectionIndex >= 0)
        {
            var section = page.Page.Sections[sectionIndex];
            if (section.Section.activeSelf)
            {
                m_pageScroll.ScrollToTop(section.Section);
            }
        }
        else
        {
            m_pageScroll.ScrollToVertical(0);
        }
    }

    private void OnPageActivated(PageInfo page, StringSpan sectionId, bool activated)
    {
        if (activated)
        {
            var pageUri = !sectionId.IsEmpty ? $"{page.Page.PageId}#{sectionId}" : page.Page.PageId;
            Help.SplitPageId(m_history.CurrentOrDefault, out var prevPageId, out var prevSectionId);
            // A new page adds an entry. The same page whose entry has no section is overwritten,
            // so "Ships" then "Ships#Engines" leaves one entry. The same page that already has a
            // section is left unchanged.
            if (prevPageId != page.Page.PageId)
            {
                m_history.Add(pageUri);
            }
            else if (prevSectionId.IsEmpty)
            {
                m_history.Overwrite(pageUri);
            }

            // The unread mark is cleared and the group count lowered only once per page.
            if (page.Item.UnreadMark.activeSelf)
            {
                page.Item.UnreadMark.SetActive(false);
                page.Group.UnreadCount--;
            }

            page.Item.gameObject.SetActive(true);
            page.Group.gameObject.SetActive(true);
            // Shows every section unlocked for this page, even when it was opened without a
            // section.
            foreach (var s in EnabledHelpPages.Instance.EnabledPages)
            {
                Help.SplitPageId(s, out var id, out var sid);
                if (id == page.Page.PageId)
                {
                    page.Page.EnableSections(sid);
                }
            }

            // Marks the page and each visible section in the same "PageId#SectionId" form that
            // OnEnable checks.
            if (Player.Local.TryGetComponentSafe(out PlayerHelp help))
            {
                help.SetVisited(page.Page.PageId);
                foreach (var section in page.Page.Sections)
                {
                    if (section.Section.activeSelf)
                    {
                        help.SetVisited($"{page.Page.PageId}#{section.Id}");
                    }
                }
            }

            page.Page.gameObject.SetActive(true);
            page.Group.Toggle.isOn = true;
            // If the item toggle was off, this fires its listener and runs this method again with
            // no section. That call finishes first and leaves a sectioned history entry alone, so
            // the ScrollTo below still applies the requested section.
            page.Item.Toggle.isOn = true;
            m_title.text = page.Page.PageName;
            ScrollTo(page, sectionId);
        }
        else
        {
            // Turning off only hides the content; history, item and group are left as they are.
            page.Page.gameObject.SetActive(false);
        }
    }
}
