/*
 * Task that completes once the item's help page is enabled; until then it adds an unlock-help
 * action for the item and returns false.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Rock.Quests
{
    public class TaskUnlockHelp : TaskScript<ItemDefinition>
    {
        [NotNull][SerializeField] private TaskDescription m_unlockHelp = default;

        public bool UpdateProgress(in ItemDefinition itemHelpTarget)
        {
            return base.UpdateProgress(in itemHelpTarget);
        }
        
        protected override bool OnUpdateProgress(in ItemDefinition itemHelpTarget)
        {
            // The task also completes when the help page id does not parse as a command.
            if (Help.TryParseCommand(itemHelpTarget.HelpPageId, out _, out var page) && EnabledHelpPages.Instance.ContainsPage(page) == false)
            {
                Actions.Add(m_unlockHelp, itemHelpTarget);
                return false;
            }

            return true;
        }
    }
}
