/*
 * Tracks the quest HUD's active quest entries and the task highlights derived from them. AddQuest
 * pairs a quest with its actions from the manager state, after recalculating the markers for the
 * local player. AddHighlights adds one entry for each unfinished task that has both a task
 * description and a definition. HighlightsEqual compares a stored list of identifiers with the
 * current highlights. The HighlightsChanged handler list is static, so it is shared by every
 * QuestHud. Other code reads the highlight list through Highlights, and QuestHudHelper uses it to
 * check whether an item is highlighted.
 */
using System;
using System.Collections.Generic;
using Rock;
using UnityEngine;
using UnityEngine.UI;

/// <summary>QuestHud</summary>
public class QuestHud : TrackingBehaviour<QuestHud>, IComparer<QuestHud.Info>
{
    /// <summary>Container for QuestHudItem templates</summary>
    [SerializeField]
    [NotNull]
    private RectTransform m_anyQuestVisible;
    /// <summary>Template for a single <see cref="QuestHudItem"/>.</summary>
    [SerializeField]
    [NotNull]
    private QuestHudItem m_template;

    /// <summary>Active quest data</summary>
    private List<Info> m_activeQuests = new List<Info>();
    /// <summary>Active task data</summary>
    private List<HighlightInfo> m_highlights = new List<HighlightInfo>();
    /// <summary>Highlights changed handlers</summary>
    private static InvocationList<QuestHud> m_highlightsChanged = new InvocationList<QuestHud>();

    /// <summary>Highlights were changed event</summary>
    public static event EventHandler<QuestHud> HighlightsChanged
    {
        add
        {
            // Subscriptions go into the static list, so they stay in place even when no QuestHud
            // instance exists.
            m_highlightsChanged.Add(value);
        }
        remove
        {
            m_highlightsChanged.Remove(value);
        }
    }

    /// <summary>Highlights</summary>
    public ListReader<HighlightInfo> Highlights => m_highlights;

    /// <summary>Add highlights for quest</summary>
    /// <param name="latestState">Latest state</param>
    /// <param name="latestQuest">Quest</param>
    private void AddHighlights(QuestManagerState latestState, QuestRuntime latestQuest)
    {
        // The enumerator is a struct and is disposed in the finally block, even if adding a
        // highlight throws.
        ArraySlice<TaskActionData>.Enumerator enumerator = latestState.GetActions(latestQuest).Data.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                TaskActionData current = enumerator.Current;
                Progress progress = current.Progress;
                // A task is skipped if it is completed, or if its description or definition is
                // null or destroyed, because both are needed to build the Identifier.
                if (progress.IsCompleted || !(current.TaskDescription != null) || !(current.Arg0.Definition != null))
                {
                    continue;
                }
                HighlightInfo highlightInfo = default(HighlightInfo);
                highlightInfo.Definition = current.Arg0.Definition;
                highlightInfo.Task = current.TaskDescription;
                // Entries are added without checking for duplicates, so two tasks with the same
                // definition and description produce two equal entries.
                m_highlights.Add(highlightInfo);
            }
        }
        finally
        {
            enumerator.Dispose();
        }
    }

    /// <summary>Add a quest to the active set</summary>
    /// <param name="state">Current state</param>
    /// <param name="quest">Quest to add</param>
    private void AddQuest(QuestManagerState state, QuestRuntime quest)
    {
        Info info = default(Info);
        info.Quest = quest;
        info.Actions = state.GetActions(quest);
        // The markers are recalculated relative to the local player before the entry is stored, so
        // each Info holds positions for that player.
        info.Actions.RecalculateMarkers(Player.Local);
        m_activeQuests.Add(info);
    }

    /// <summary>
    /// The comparison depends on order: the same highlights in a different order count as a change.
    /// Each Identifier puts the definition's instance ID in the upper 32 bits and the task's
    /// instance ID in the lower 32 bits.
    /// </summary>
    private static bool HighlightsEqual(ReadOnlySpan<ulong> previous, ReadOnlySpan<HighlightInfo> current)
    {
        if (previous.Length != current.Length)
        {
            return false;
        }
        for (int i = 0; i < previous.Length; i++)
        {
            ulong identifier = previous[i];
            HighlightInfo highlightInfo = current[i];
            if (identifier != highlightInfo.Identifier)
            {
                return false;
            }
        }
        return true;
    }

    int IComparer<Info>.Compare(Info x, Info y)
    {
        // The comparison is reversed (y against x), which sorts by descending priority. For
        // priorities 5 and 2, Compare(5, 2) returns 2.CompareTo(5) = -1, so the priority-5 quest
        // comes first.
        return y.Quest.Quest.Priority.CompareTo(x.Quest.Quest.Priority);
    }

    /// <summary>Highlighted definition of a task</summary>
    public struct HighlightInfo
    {
        public Definition Definition;
        public TaskDescription Task;

        /// <summary>Identifier combined from definition and task</summary>
        public ulong Identifier => (ulong)(uint)Definition.GetInstanceID() << 32 | (uint)Task.GetInstanceID();
    }

    /// <summary>Quest state data</summary>
    public struct Info
    {
        public QuestRuntime Quest;
        public QuestActions Actions;
    }
}
