/*
 * Opens, toggles and retargets the help window through the game window manager. Combined
 * page-and-section ids are split with Help.SplitPageId before HelpScreenUI opens them.
 */
namespace Dorvoria
{
using UnityEngine.UIElements;
using UI = global::UI;

using UnityEditor;
using UnityEngine;
using Rock.Text;

public static class ArchiveHelp
{
    public static void OpenPage(StringSpan pageSectionId)
    {
        // Help opens only when no screen is on top. The page is then shown only if help actually
        // ended up open.
        if (UiScreenManager<GameWindowManager>.Instance.TopScreen == null)
        {
            UiScreenManager<GameWindowManager>.Instance.Open(GameWindows.Help);
        }

        if (pageSectionId.IsEmpty)
        {
            return;
        }

        if (UiScreenManager<GameWindowManager>.Instance.IsOpened(GameWindows.Help))
        {
            Help.SplitPageId(pageSectionId, out StringSpan pageId, out StringSpan sectionId);
            UiScreenManager<GameWindowManager>.Instance.GetScreen(GameWindows.Help).GetComponent<HelpScreenUI>().OpenPage(pageId, sectionId);
        }
    }

    public static void SetCurrentPage(StringSpan pageSectionId)
    {
        Help.SplitPageId(pageSectionId, out var pageId, out var sectionId);
        // Unlike OpenPage, this never opens the window; it only retargets help that is already
        // open.
        var currentHelp = UiScreenManager<GameWindowManager>.Instance.GetScreen(GameWindows.Help);
        if (currentHelp != null)
        {
            currentHelp.GetComponent<HelpScreenUI>().OpenPage(pageId, sectionId);
        }
    }

    public static void Toggle(string command)
    {
        // When help was open, closing it completes the toggle.
        if (UiScreenManager<GameWindowManager>.Instance.Close(GameWindows.Help))
        {
            return;
        }

        if (string.IsNullOrEmpty(command))
        {
            OpenPage(StringSpan.Empty);
        }
        else
        {
            Help.TryParseCommand(command, out char triggerType, out StringSpan pageSectionId);
            Help.SplitPageId(pageSectionId, out var pageId, out var sectionId);
            // Both the bare page and the page with its section are requested as unlocked before
            // help is opened.
            EnabledHelpPages.Instance.AddPageClient(pageId);
            EnabledHelpPages.Instance.AddPageClient(pageSectionId);
            OpenPage(pageSectionId);
        }
    }
}

}
