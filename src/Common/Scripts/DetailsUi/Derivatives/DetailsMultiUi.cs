/*
 * Switches between several DetailsUi pages and shows the first one, starting from the current
 * page, that can display the target. Its TargetType is that of page 0.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class DetailsMultiUi : DetailsUi
{
    [NotNull, SerializeField, Tooltip("Individual pages, when switched whole page game object is (de)activated")]
    DetailsUi[] m_pages = EmptyArray<DetailsUi>.Value;

    [Validate("At least one page is required")]
    protected bool ValidateHasPages => 
        m_pages != null && m_pages.Length > 0;

    int m_currentPageIndex;

    public override Type TargetType => m_pages[0].TargetType;

    public override bool TryUpdateUi(Component target, ToolInput input)
    {
        // Alt fire or next ammo steps forward and previous ammo steps back, both wrapping. For
        // example, with 3 pages, stepping back from index 0 gives (0 - 1 + 3) % 3 = 2.
        if (input.AltFire.triggered || input.NextAmmo.triggered) {
            m_currentPageIndex = (m_currentPageIndex + 1) % m_pages.Length;
        }

        if (input.PreviousAmmo.triggered) {
            m_currentPageIndex = (m_currentPageIndex - 1 + m_pages.Length) % m_pages.Length;
        }

        // Tries each page at most once. A page that rejects the target advances the index, so
        // after a full failed cycle the index is back where it started and false is returned with
        // the active pages unchanged.
        for (int i = 0; i < m_pages.Length; i++) {
            if (m_pages[m_currentPageIndex].TryUpdateUi(target, input)) {
                ActivatePage(m_currentPageIndex);
                return true;
            } else {
                m_currentPageIndex = (m_currentPageIndex + 1) % m_pages.Length;
            }
        }

        return false;
    }

    /// <summary>
    /// Only the chosen page's object stays active.
    /// </summary>
    void ActivatePage(int pageIndex)
    {
        for (int i = 0; i < m_pages.Length; i++) {
            m_pages[i].gameObject.SetActive(i == pageIndex);
        }
    }
}
