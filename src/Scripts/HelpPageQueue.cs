/*
 * Describes one help page event: the page id, plus flags telling receivers whether to record the
 * page, show a notice, or open help.
 */
using Rock.Text;
using UnityEngine;

public struct HelpPageEvent
{
    public StringSpan PageId;

    public bool NewPage;
    public bool NewPageNotice;
    public bool OpenHelp;

    public HelpPageEvent(StringSpan pageId, bool newPage, bool newPageNotice, bool openHelp)
    {
        PageId        = pageId;
        NewPage       = newPage;
        NewPageNotice = newPageNotice;
        OpenHelp      = openHelp;
    }
}
