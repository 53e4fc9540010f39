/*
 * Tracks which help pages a player has visited and keeps that set networked and persistent. The
 * full set is sent only in the initial serialization state. After that, each new visit goes from
 * client to server as a command. Save writes each visited page with Visited set to true, and
 * LateLoad rebuilds the set from saved data.
 */
using System;
using System.Linq;
using Rock.Text;
using UnityEngine;
using UnityEngine.Networking;

public class PlayerHelp : NetworkBehaviour, IPersistentBehaviourLateLoad<PlayerHelp.DataPlayerHelp>
{
    [DisplayPlay(30)]
    private OrderedHashSet<StringSpan>.Reader EnabledPages => EnabledHelpPages.Instance.EnabledPages;

    [DisplayPlay(36)]
    public OrderedHashSet<StringSpan>.Reader VisitedPages => m_visitedPages.Items;

    /// <summary>
    /// For example, 10 enabled pages and 3 visited gives 7. Visited pages that are not currently
    /// enabled still subtract.
    /// </summary>
    public int UnreadCount => EnabledHelpPages.Instance.EnabledPages.Count - m_visitedPages.Count;


    private OrderedHashSet<StringSpan> m_visitedPages = new OrderedHashSet<StringSpan>(32);


    /// <summary>
    /// Writes a packed count followed by each page as a string, but only in the initial state.
    /// Otherwise it returns false, so no delta is ever sent.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        if (initialState)
        {
            writer.WritePackedUInt32((uint) m_visitedPages.Count);
            foreach (StringSpan span in m_visitedPages)
                writer.WriteString(span.ToString());
            return true;
        }
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            // Adds to the existing set rather than replacing it. Duplicates are ignored by the
            // set.
            uint pageCount = reader.ReadPackedUInt32();
            for (int pa = 0; pa < (int) pageCount; pa++)
            {
                string pageName = reader.ReadString();
                m_visitedPages.Add(pageName);
            }
        }
    }

    private static CommandCall<PlayerHelp, StringSpan> m_cmdAddVisitedPage = new CommandCall<PlayerHelp, StringSpan>((x, data) => x.OnCmdAddVisitedPage(data), true, 0, 0);
    private void OnCmdAddVisitedPage(StringSpan pageId)
    {
        m_visitedPages.Add(pageId);
    }

    /// <summary>
    /// Returns true and sends the command only when the page is newly added. A repeat visit sends
    /// nothing.
    /// </summary>
    public bool SetVisited(StringSpan pageId)
    {
        if (m_visitedPages.Add(pageId))
        {
            m_cmdAddVisitedPage.CallCommand(this, pageId);
            return true;
        }

        return false;
    }

    public bool IsVisited(StringSpan pageId)
    {
        return m_visitedPages.Contains(pageId);
    }

    public class DataPlayerHelp : DataComponent
    {
        public PageInfo[] Pages = EmptyArray<PageInfo>.Value;
    }

    public struct PageInfo
    {
        public string Name;
        public bool Visited;
    }

    void IPersistentBehaviourBase<DataPlayerHelp>.Save(DataPlayerHelp data)
    {
        data.Pages = new PageInfo[m_visitedPages.Count];
        int i = 0;
        foreach (StringSpan page in m_visitedPages)
        {
            data.Pages[i++] = new PageInfo() {
                Name    = page.ToString(),
                Visited = true
            };
        }
    }


    void IPersistentBehaviourLateLoad<DataPlayerHelp>.LateLoad(DataPlayerHelp data)
    {
        // Replaces the current set entirely. Entries with Visited false are skipped.
        m_visitedPages = new OrderedHashSet<StringSpan>(data.Pages.Length);

        foreach (PageInfo page in data.Pages)
        {
            if (page.Visited)
                m_visitedPages.Add(page.Name);
        }
    }
}
