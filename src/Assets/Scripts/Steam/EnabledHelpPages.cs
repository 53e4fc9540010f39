/*
 * Tracks which help pages are unlocked, replicates them from server to clients and persists them
 * through DataEnabledHelpPages. The server adds pages with AddPageServer, and clients ask through
 * a command that the server applies silently. Each server-side call that adds a page or asks to
 * open help is forwarded by RPC, so clients update their own set and raise the same PageEvent. The
 * full set travels only in the initial serialization, and later changes arrive only by RPC.
 */
namespace Dorvoria
{
using System.Linq;
using UnityEngine.UIElements;
using UI = global::UI;

using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.Networking;
using Rock.Text;

public class EnabledHelpPages : NetworkBehaviour, IPersistentBehaviour<DataEnabledHelpPages>
{
    /// <summary>
    /// A set that keeps insertion order. Add ignores duplicates and reports whether the page was
    /// new, and the events and RPCs depend on that result.
    /// </summary>
    private OrderedHashSet<StringSpan> m_enabledPages = new OrderedHashSet<StringSpan>(32);

    private static RpcCall<EnabledHelpPages, StringSpan, bool, bool> m_rpcAddPage = new RpcCall<EnabledHelpPages, StringSpan, bool, bool>((component, data) => { component.OnRpcAddPage(data.Item1, data.Item2, data.Item3); });
    private static CommandCall<EnabledHelpPages, StringSpan> m_cmdAddPage = new CommandCall<EnabledHelpPages, StringSpan>((component, page) => component.OnCmdAddPage(page));

    private static EnabledHelpPages m_instance = null;

    private static InvocationList<HelpPageEvent> m_pageEvent = new InvocationList<HelpPageEvent>();

    public static EnabledHelpPages Instance => m_instance;

    public static InvocationList<HelpPageEvent> PageEvent => m_pageEvent;

    public OrderedHashSet<StringSpan>.Reader EnabledPages => new OrderedHashSet<StringSpan>.Reader(m_enabledPages);

    private void OnEnable()
    {
        // Only the first enabled instance registers. After it is disabled, Instance stays null
        // until some instance is enabled again.
        if (m_instance == null)
        {
            m_instance = this;
        }
    }

    private void OnDisable()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    public bool ContainsPage(StringSpan pageId)
    {
        return m_enabledPages.Contains(pageId);
    }

    public enum OpenHelpMode
    {
        Never,
        Always,
        NewPage
    }

    public bool AddPageServer(StringSpan pageId, bool silent = false, EnabledHelpPages.OpenHelpMode openHelp = EnabledHelpPages.OpenHelpMode.Never)
    {
        // Returns false for an empty id or when no server is active; otherwise it returns whether
        // the page was newly added.
        return pageId.IsEmpty ? false : NetworkServer.active && AddInternal(pageId, silent, openHelp);
    }

    public void AddPageClient(StringSpan pageId)
    {
        if (pageId.IsEmpty)
        {
            return;
        }
        // The server handles this command with silent set and help never opened. The client's own
        // set changes only through the RPC that follows.
        m_cmdAddPage.CallCommand(this, pageId);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        if (initialState)
        {
            // Writes the count, then each page string; OnDeserialize reads them back in this
            // order.
            writer.WritePackedUInt32((uint)m_enabledPages.Count);
            foreach (StringSpan page in m_enabledPages)
            {
                NetworkExtensions.WriteString(writer, page.Span);
            }
            return true;
        }

        // There is no delta state, because additions after the initial state are sent by RPC.
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            uint len = reader.ReadPackedUInt32();
            for (int i = 0; i < len; ++i)
            {
                // Pages are merged into the existing set, and duplicates are ignored.
                m_enabledPages.Add(NetworkExtensions.ReadString(reader));
            }
        }
    }

    private bool AddInternal(StringSpan pageId, bool silent, EnabledHelpPages.OpenHelpMode openHelpMode)
    {
        bool pageAdded = m_enabledPages.Add(pageId);
        // Example: with NewPage, a page that is already enabled gives pageAdded false and openHelp
        // false, so there is no event and no RPC. With Always, the same call still opens help and
        // is forwarded.
        bool openHelp = (openHelpMode == EnabledHelpPages.OpenHelpMode.Always) || (openHelpMode == EnabledHelpPages.OpenHelpMode.NewPage && pageAdded);
        InvokeEvent(pageId, pageAdded, silent, openHelp);

        if (NetworkServer.active && (pageAdded || openHelp))
        {
            m_rpcAddPage.CallRpc(this, pageId, silent, openHelp);
        }

        return pageAdded;
    }

    private void OnRpcAddPage(StringSpan pageId, bool silent, bool openHelp)
    {
        // Runs the same Add on the client, so pageAdded reflects the local set and is false if the
        // page was already received in the initial state.
        bool pageAdded = m_enabledPages.Add(pageId);
        InvokeEvent(pageId, pageAdded, silent, openHelp);
    }

    private void OnCmdAddPage(StringSpan pageId)
    {
        AddInternal(pageId, true, EnabledHelpPages.OpenHelpMode.Never);
    }

    private void InvokeEvent(StringSpan pageId, bool pageAdded, bool silent, bool openHelp)
    {
        if (pageAdded || openHelp)
        {
            // The notification flag is set only for newly added pages that are not silent.
            HelpPageEvent pageEvent = new HelpPageEvent(pageId, pageAdded, pageAdded && !silent, openHelp);
            m_pageEvent.Invoke(ref pageEvent);
        }
    }

    void IPersistentBehaviourBase<DataEnabledHelpPages>.Save(DataEnabledHelpPages data)
    {
        data.EnabledPages = new string[m_enabledPages.Count];
        int i = 0;

        foreach (StringSpan page in m_enabledPages)
        {
            data.EnabledPages[i++] = page.ToString();
        }
    }

    void IPersistentBehaviour<DataEnabledHelpPages>.Load(DataEnabledHelpPages data)
    {
        foreach (string page in data.EnabledPages)
        {
            // Loaded pages are merged into the current set without raising any event.
            m_enabledPages.Add(page);
        }
    }

    public override bool ValidateCommand(NetworkConnection sender, int cmdHash)
    {
        // The add-page command is the only command accepted from clients.
        return cmdHash == m_cmdAddPage.CmdHash;
    }
}

}
