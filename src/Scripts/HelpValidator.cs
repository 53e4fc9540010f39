/*
 * Checks help commands against the pages on the help window's UI prefab. The HelpScreenUI
 * component is looked up once and cached.
 */
using Rock.Text;
using UnityEngine;
using UnityEngine.Internal;

public static class HelpValidator
{
    private static HelpScreenUI m_uiPrefab;
    public static HelpScreenUI UiPrefab
    {
        get
        {
            if (m_uiPrefab == null)
                m_uiPrefab = GameWindows.Help.GetComponent<HelpScreenUI>();

            return m_uiPrefab;
        }
    }


    /// <summary>
    /// A command is valid only if it parses, its page exists on the prefab, and its section, when
    /// one is given, is found in that page.
    /// </summary>
    public static bool IsValidPage(string commandOrPage)
    {
        if (!Help.TryParseCommand(commandOrPage, out char cmdId, out StringSpan pageAndSection))
            return false;

        Help.SplitPageId(pageAndSection, out StringSpan pageId, out StringSpan sectionId);

        if (!UiPrefab.Pages.TryGetValue(pageId, out HelpPageUI pageUi))
            return false;

        if (!sectionId.IsEmpty && pageUi.FindSectionIndex(sectionId) < 0)
            return false;

        return true;
    }
}
