/*
 * Handles quest change events. When a quest's flags newly gain Finished, it opens the tutorial end
 * screen on an active server and hides each listed quest that has an instance in the same manager.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Rock.Quests
{
    public class QuestEventTutorialEnd : EventHandlerBehaviour<QuestChangedEvent>
    {
        [NotNull][SerializeField] private UiScreen m_tutorialEndScreen = default;
        [NotNull][SerializeField] private Quest[] m_hideQuests = EmptyArray<Quest>.Value;

        protected override void OnEvent(QuestChangedEvent args)
        {
            // Comparing with PreviousFlags reacts only to the transition into Finished, not to
            // later changes.
            if (args.Instance.Flags.HasFlag(QuestStateFlags.Finished) && 
                args.PreviousFlags.HasFlag(QuestStateFlags.Finished) == false)
            {
                // Only the server opens the screen; hiding below runs either way.
                if (NetworkServer.active)
                {
                    PriorityWindowManager.Instance.Open(m_tutorialEndScreen);
                }

                foreach (var quest in m_hideQuests)
                {
                    if (args.Instance.Manager.TryGetInstance(quest, out var instance))
                    {
                        instance.IsVisible = false;
                    }
                }
            }
        }
    }
}
