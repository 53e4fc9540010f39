/*
 * Links an object to a help page through a command string and a localized title shown on the HUD.
 * In the editor, validation checks that the command resolves to an existing page and section
 * through HelpValidator. Localization processes the title in place.
 */
using System;
using Newtonsoft.Json;
using Rock;
using Rock.Lexer;
using Rock.Mathematics;
using Rock.Scripting;
using Rock.Serialization;
using Rock.Text;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class HelpReference : LocalizedBehaviour, IHelpProvider
{
    [NotNull]
    [SerializeField]
    private string m_helpCommand;

    public string HelpCommand => m_helpCommand;


    public string HelpTitle => m_helpTitle;

    [LocalizedStringFormat("help.title.{0}", "Title visible on HUD when player is pointing at the object")]
    [SerializeField]
    private LocalizedString m_helpTitle = LocalizedString.Null;


    [Validate("Invalid command, page or section")]
    private bool IsValidCommand => HelpValidator.IsValidPage(m_helpCommand);

    /// <summary>
    /// Only true when the localized title resolves to non-empty text.
    /// </summary>
    private bool IsTitleValid => !string.IsNullOrEmpty(m_helpTitle.Text);

    private const string m_titlePrefix   = "help.title.";
    private const string m_defaultComment = "Title visible on HUD when player is pointing at the object";
    
    /// <summary>
    /// The title comes from the page info when it exists, otherwise from the section id if there is
    /// one, otherwise from the page id. The id joins page and section with a dot, so page "a" with
    /// section "b" gives "a.b". When the command does not parse, both outputs are null.
    /// </summary>
    private bool TryParseCommand(out string id, out string title)
    {
        if (Help.TryParseCommand(m_helpCommand, out char cmdId, out StringSpan pageSectionId))
        {
            Help.SplitPageId(pageSectionId, out StringSpan pageId, out StringSpan sectionId);

            title = Help.TryGetPageInfo(pageSectionId, out string pageTitle, out Sprite icon) ? pageTitle
                  : sectionId.IsEmpty                                                        ? pageId.ToString()
                  :                                                                            sectionId.ToString();

            id = pageId.ToString() + (sectionId.IsEmpty ? string.Empty : "." + sectionId);
            return true;
        }

        id    = null;
        title = null;
        return false;
    }

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_helpTitle);
    }
}
