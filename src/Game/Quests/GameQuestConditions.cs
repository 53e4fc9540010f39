/*
 * Decides when a quest may be unlocked, started or skipped, adding game rules on top of the base
 * player conditions. Start caches the quest's position in its quest line. IsUnlocked then requires
 * the previous quest in that line, every listed prerequisite and every unlock condition, unless
 * the dev unlock setting is on or the quest has already left Inactive. A quest is skipped once its
 * configured skipping quest is finished and no longer available. The editor-only properties show
 * the neighbouring quests in the line and warn when nothing gates availability.
 */
using System;
using UnityEngine;

namespace Rock.Quests
{
    public class GameQuestConditions : PlayerQuestConditions
    {
        [NotNull]
        [SerializeField]
        [ReorderableList(SingleLine = true)]
        [Tooltip("List of tasks which must be completed for this task to become available")]
        private Quest[] m_prerequisites = EmptyArray<Quest>.Value;
        public ArrayReader<Quest> Prerequisites => m_prerequisites;

        [NotNull]
        [SerializeField]
        [Tooltip("All unlock conditions must pass to make quest available")]
        private QuestUnlockCondition[] m_unlockConditions = EmptyArray<QuestUnlockCondition>.Value;

        [SerializeField]
        [Tooltip("When completed, current quest is skipped (even when it's no yet available)")]
        private Quest m_skippedBy = default;
        public Quest SkippedBy => m_skippedBy;

        private QuestLine m_questLine;
        /// <summary>
        /// Position of m_quest inside m_questLine, set together with it in Start; only meaningful
        /// when m_questLine is non-null.
        /// </summary>
        private int m_questLineIndex;

        // editor ui

        [Display("Quest line", 36)]
        private QuestLine Editor_QuestLine
        {
            get
            {
                return QuestLine.Find(GetComponent<Quest>(), out _);
            }
        }

        [Display("Previous quest", 42)]
        private Quest Editor_PreviousQuest
        {
            get
            {
                var questLine = QuestLine.Find(GetComponent<Quest>(), out var index);
                // Index 0 is the first quest of the line, so it has no predecessor.
                return questLine != null && index > 0 ? questLine.Quests[index - 1] : null;
            }
        }

        [Display("Next quest", 52)]
        private Quest Editor_NextQuest
        {
            get
            {
                var questLine = QuestLine.Find(GetComponent<Quest>(), out var index);
                return questLine != null && index < questLine.Quests.Count - 1 ? questLine.Quests[index + 1] : null;
            }
        }

        [HelpBox(62, MessageType = HelpBoxMessageType.Warning)]
        private string Editor_Warning
        {
            get
            {
                return Editor_QuestLine == null && m_prerequisites.Length == 0
                    ? "Quest has no unlock condition and is not part of quest line, it will be always available!"
                    : null;
            }
        }

        private void Start()
        {
            // Cached once here, so IsUnlocked sees the quest line as it was at Start.
            m_questLine = QuestLine.Find(m_quest, out m_questLineIndex);
        }

        public override bool Precondition()
        {
            // The base conditions are checked only once the player has a drillship.
            return PlayerBinding.Drillship != null && base.Precondition();
        }

        public override bool StartCondition()
        {
            return IsUnlocked(Quest) && base.StartCondition();
        }

        public override bool SkipCondition()
        {
            // Short-circuit OR: the base skip condition runs only when no finished quest skips
            // this one.
            return IsSkippedByCompleted(Quest.Manager) || base.SkipCondition();
        }

        private bool IsUnlocked(QuestRuntime runtime)
        {
            if (DevSettings.Instance.UnlockQuests)
            {
                return true;
            }

            // Any state other than Inactive counts as unlocked, so the rules below only gate a
            // quest that has not yet become active.
            if (runtime.State != QuestState.Inactive)
            {
                return true;
            }

            // Only quests after the first in a line (index > 0) need their predecessor finished.
            if (m_questLine != null && m_questLineIndex > 0)
            {
                var manager = runtime.Manager;
                var quests = m_questLine.Quests;

                if (WasFinished(manager, quests[m_questLineIndex - 1]) == false)
                {
                    return false;
                }
            }

            foreach (var prerequisite in m_prerequisites)
            {
                if (WasFinished(runtime.Manager, prerequisite) == false)
                {
                    return false;
                }
            }

            foreach (var condition in m_unlockConditions)
            {
                if (condition.IsFulfilled() == false)
                {
                    return false;
                }
            }

            return true;
        }

        private bool WasFinished(QuestManager manager, Quest quest)
        {
            // A quest with no instance in the manager counts as not finished.
            return manager.TryGetInstance(quest, out var instance) && instance.Flags.HasFlag(QuestStateFlags.Finished);
        }

        public bool IsSkippedByCompleted(QuestManager manager)
        {
            // The mask test needs Finished set and Available clear; e.g. flags Available|Finished
            // mask to Available|Finished, which is not equal to Finished, so there is no skip.
            return m_skippedBy != null
                && manager.TryGetInstance(m_skippedBy, out var other) 
                && (other.Flags & (QuestStateFlags.Available | QuestStateFlags.Finished)) == QuestStateFlags.Finished;
        }
    }
}
