/*
 * Reacts to help page events while it is enabled. A page that has a sidebar tutorial is routed to
 * TutorialScreenDirector. Any other page goes to the archive help screen and to HUD notices, gated
 * by the ShowHelp option.
 */
using System;
using System.Text;
using Rock.Text;
using UnityEngine;
using UnityEngine.Networking;

public class HelpUiHandler : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Notice when page is added, {0} = PageName")]
    private HudMessageAsset m_pageAddedNotice;

    [SerializeField]
    [Tooltip("Notice when page is expanded, {0} = PageName")]
    private HudMessageAsset m_pageExpandedNotice;

    [NotNull]
    [SerializeField]
    [Tooltip("Notification that will be shown when a new tutorial is available")]
    private HudNotification m_newTutorialNotification;

    private PlayerHelp m_playerHelp;

    public void OnEnable()
    {
        EnabledHelpPages.PageEvent.Subscribe(PageEventHandler);
    }

    public void OnDisable()
    {
        EnabledHelpPages.PageEvent.Unsubscribe(PageEventHandler);
    }

    private void PageEventHandler(HelpPageEvent evt)
    {
        // A page with a tutorial never reaches the default help path.
        if (HandleAsTutorialPage(evt))
            return;

        HandleAsDefaultHelp(evt);
    }

    /// <summary>
    /// Returns true whenever a tutorial exists for the page, even if it neither opens nor notifies.
    /// A NewPage event registers the tutorial. The screen opens only in singleplayer with sidebar
    /// hints enabled. Otherwise a notice request adds the notification, and the Contains check
    /// keeps it from being added twice.
    /// </summary>
    private bool HandleAsTutorialPage(HelpPageEvent evt)
    {
        if (!TutorialScreenDirector.TryGetTutorial(evt.PageId, out SidescreenTutorial tutorial))
            return false;

        if (evt.NewPage)
            TutorialScreenDirector.AddTutorial(tutorial);

        if (evt.OpenHelp && NetworkManager.IsSingleplayer && Options.Instance.SidebarHints)
            TutorialScreenDirector.OpenTutorialScreen();
        else if (evt.NewPageNotice && !HudNotifications.Contains(m_newTutorialNotification))
            HudNotifications.Add(m_newTutorialNotification);

        return true;
    }

    private void HandleAsDefaultHelp(HelpPageEvent evt)
    {
        if (Options.Instance.ShowHelp)
        {
            if (evt.NewPageNotice)
                ShowNotice(evt.PageId);

            // OpenHelp opens the page directly. Without it, NewPage only makes the page current.
            if (evt.OpenHelp)
                ArchiveHelp.OpenPage(evt.PageId);
            else if (evt.NewPage)
                ArchiveHelp.SetCurrentPage(evt.PageId);
        }
    }

    private void ShowNotice(StringSpan pageId)
    {
        Help.SplitPageId(pageId, out StringSpan baseId, out StringSpan sectionId);

        bool isFullPage = sectionId.IsEmpty;
        bool isSection  = !isFullPage;

        if (Help.TryGetPageInfo(baseId, out string pageTitle, out Sprite pageIcon))
        {
            // A notice for a section is suppressed while the local player has not visited its base
            // page. If PlayerHelp cannot be obtained, the notice is shown anyway. A page without
            // page info produces no notice at all.
            if (isSection &&
                Player.Local.TryCacheComponentSafe(ref m_playerHelp) &&
                !m_playerHelp.IsVisited(baseId))
            {
                return;
            }

            HudMessageData message = isFullPage ? m_pageAddedNotice : m_pageExpandedNotice;

            StringBuilder processedText = new StringBuilder();

            if (TextPreProcessing.Process(message.Text, processedText))
                message.Text = processedText.ToString();

            // In both title and text, {0} becomes the page title after text preprocessing.
            message.Title  = string.Format(message.Title, pageTitle);
            message.Text   = string.Format(message.Text,  pageTitle);
            message.Sprite = pageIcon;

            HudNotices.Add(message);
        }
    }
}
