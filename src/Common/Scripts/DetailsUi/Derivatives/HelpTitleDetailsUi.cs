/*
 * Shows the target's help title. In dev mode or the editor, an empty title is replaced by "ERR: "
 * plus the help command so missing text stands out.
 */
using TMPro;
using UnityEngine;

public class HelpTitleDetailsUi : DetailsUi<IHelpProvider>
{
    [SerializeField] protected TMP_Text m_title = null;

    protected override void UpdateUi(IHelpProvider target, ToolInput input)
    {
        if (m_title != null) {
            var title = target.HelpTitle;

            m_title.text = DevMode.EnabledOrEditor && string.IsNullOrEmpty(title)
                ? "ERR: " + target.HelpCommand
                : title;
        }
    }
}
