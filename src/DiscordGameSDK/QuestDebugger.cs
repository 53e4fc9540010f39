/*
 * Records quest evaluation as it runs each frame and draws it, with the quest hierarchy, as a
 * debug GUI panel whose buttons can change quest state. Init registers OnGui, OnLoad and OnUnload
 * with DevOutput, and OnLoad subscribes to QuestDebuggerEvent so that player, quest and task
 * Begin/End events build a tree of player data, quest data and nested task data through the
 * m_currentTasks stack. AddMessage and AddTaskActions append to the innermost open task, so they
 * must be called between a Begin and its matching End. FrameStart drops the captured player trees,
 * while the quest hierarchy in m_questInfos and m_questLines persists until unload. Expanded
 * sections are remembered by string ids built from player, quest and task names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;

public static class QuestDebugger
{
    /// <summary>
    /// One player's captured quests. The struct is copied by value, but Quests is a shared list
    /// reference, so the copy stored by PlayerEnd sees every quest added to m_currentPlayer after
    /// PlayerBegin.
    /// </summary>
    private struct PlayerDebugData
    {
        public string PlayerName;
        public List<QuestDebugData> Quests;

        public PlayerDebugData(string playerName)
        {
            PlayerName = playerName;
            Quests = new List<QuestDebugData>();
        }
    }

    /// <summary>
    /// One quest's capture. QuestData starts as an empty root task, and TaskEnd overwrites it when
    /// the quest's root task is popped.
    /// </summary>
    private struct QuestDebugData
    {
        public QuestRuntime Quest;
        public TaskDebugData QuestData;

        public QuestDebugData(QuestRuntime quest)
        {
            Quest = quest;
            QuestData = new TaskDebugData(quest.Quest.name);
        }
    }

    /// <summary>
    /// Orders quests by their position in Line.Quests. For example, indices 2 and 5 give -3, so x
    /// sorts first. A quest missing from the line gets index -1 and sorts before all others.
    /// </summary>
    private struct QuestLineComparer : IComparer<QuestRuntime>
    {
        public QuestLine Line;
        public int Compare(QuestRuntime x, QuestRuntime y)
        {
            return Line.Quests.IndexOf(x.Quest) - Line.Quests.IndexOf(y.Quest);
        }
    }

    /// <summary>
    /// Data holds entries in the order they were recorded: formatted message strings,
    /// TaskActionData and nested TaskDebugData. DrawTask dispatches on each entry's type.
    /// </summary>
    private struct TaskDebugData
    {
        public string TaskName;
 
        public List<object> Data;

        public TaskDebugData(string taskName)
        {
            TaskName = taskName;
            Data = new List<object>();
        }
    }

    /// <summary>
    /// Converts to bool for the open state, and on Dispose closes the layout container only if the
    /// section was open, matching OpenableSection, which begins a container only when open.
    /// </summary>
    private class OpenableSectionGuard : IDisposable
    {
        private bool m_sectionOpen;

        public OpenableSectionGuard(bool isOpen)
        {
            m_sectionOpen = isOpen;
        }

        public static implicit operator bool(OpenableSectionGuard guard) => guard.m_sectionOpen;
     
        void IDisposable.Dispose()
        {
            if (m_sectionOpen)
            {
                EndContainer();
            }
        }
    }
    
    public static bool Enabled => m_enabled;

    /// <summary>
    /// Passed for the argument slots that an AddMessage overload does not use.
    /// </summary>
    private static object m_null = null;

    private static GUIStyle m_scrollareaStyle = null;
    private static GUIStyle m_dropdownStyle = null;
    private static Vector2 m_scrollPosition = Vector2.zero;

    private static Color m_skippedQuestColor = new Color(0.5f, 0.5f, 0.5f);
    private static Color m_activeQuestColor = Color.red;
    private static Color m_completedQuestColor = Color.green;
    private static Color m_availableQuestColor = Color.yellow;

    /// <summary>
    /// Player and quest currently being built from Begin/End events; m_data holds the finished
    /// players for the current frame.
    /// </summary>
    private static QuestDebugger.PlayerDebugData m_currentPlayer;
    private static QuestDebugger.QuestDebugData m_currentQuest;
    private static List<QuestDebugger.PlayerDebugData> m_data = new List<QuestDebugger.PlayerDebugData>();

    /// <summary>
    /// Orphan stays true only when a quest is in no quest line and has no prerequisite. Children
    /// lists quests whose first prerequisite is this quest.
    /// </summary>
    private struct QuestInfo
    {
        public bool Orphan;
        public List<QuestRuntime> Children;
    }
    
    private static Dictionary<QuestRuntime, QuestInfo> m_questInfos = new Dictionary<QuestRuntime, QuestInfo>();
    /// <summary>
    /// Each line's quests, kept sorted by their order in the line via InsertSorted.
    /// </summary>
    private static Dictionary<QuestLine, List<QuestRuntime>> m_questLines = new Dictionary<QuestLine, List<QuestRuntime>>();
    
    /// <summary>
    /// Ids of expanded sections. They survive FrameStart and are cleared on unload or by "Close
    /// everything".
    /// </summary>
    private static HashSet<string> m_openedData = new HashSet<string>();
    /// <summary>
    /// m_openAll only picks the button label and the toggle direction. m_overrideOpen lasts one
    /// OnGui pass, during which IsOpen opens and records every section drawn.
    /// </summary>
    private static bool m_openAll = false;
    private static bool m_overrideOpen = false;

    /// <summary>
    /// Stack of open tasks; its bottom entry is the current quest's root task.
    /// </summary>
    private static List<QuestDebugger.TaskDebugData> m_currentTasks = new List<QuestDebugger.TaskDebugData>();
    private static StringBuilder m_tmpStringBuilder = new StringBuilder();
    /// <summary>
    /// Separate builder so that flattening an enumerable argument does not write into
    /// m_tmpStringBuilder, which AddMessageInternal has already cleared before the arguments are
    /// evaluated.
    /// </summary>
    private static StringBuilder m_tmpStringBuilderForArgs = new StringBuilder();

    private static RichTextWriter m_textWriter = new RichTextWriter(128);
    /// <summary>
    /// Style names referenced by AppendString and SetStyle below. A name must match one of these
    /// entries.
    /// </summary>
    private static List<RichTextStyle> m_textWriterStyles = new List<RichTextStyle>()
    {
        new RichTextStyle("big", Color.white, 20, isBold:true),
        new RichTextStyle("normal", Color.white, 14),
        new RichTextStyle("sub", new Color(0.7f, 0.7f, 0.7f), 12, isItalic:true),
        new RichTextStyle("info", new Color(1f, 0.95f, 0.7f), 12, isItalic:true),
        new RichTextStyle("skippedQuest", m_skippedQuestColor, 14),
        new RichTextStyle("activeQuest", m_activeQuestColor, 14),
        new RichTextStyle("completedQuest", m_completedQuestColor, 14),
        new RichTextStyle("availableQuest", m_availableQuestColor, 14),
    };

    private static bool m_enabled;

    /// <summary>
    /// Runs when the runtime loads, so the panel is registered before anything is captured. Capture
    /// itself starts only in OnLoad.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        DevOutput.Register("Quests", OnGui, OnLoad, OnUnload);
        m_textWriter.Styles = m_textWriterStyles;
    }

    private static void OnLoad()
    {
        m_enabled = true;
        QuestDebuggerEvent.EventReported += OnScriptingDebuggerEvent;
    }
    
    /// <summary>
    /// Unsubscribes first so no event lands mid-reset, then clears every cache and the current
    /// structs so the next load starts empty.
    /// </summary>
    private static void OnUnload()
    {
        QuestDebuggerEvent.EventReported -= OnScriptingDebuggerEvent;
        m_enabled = false;
        m_openedData.Clear();
        m_data.Clear();
        m_questInfos.Clear();
        m_questLines.Clear();
        m_currentPlayer = default;
        m_currentQuest = default;
        m_currentTasks.Clear();
    }

    /// <summary>
    /// Begin and End events are routed by the object's type. Begin for a quest also opens its root
    /// task, and objects of other types are ignored.
    /// </summary>
    private static void OnScriptingDebuggerEvent(QuestDebuggerEvent.EventKind kind, object obj)
    {
        if (!m_enabled)
        {
            return;
        }
        
        if (kind == QuestDebuggerEvent.EventKind.Begin)
        {
            if (obj is Task task)
            {
                TaskBegin(task.name);
            }
            else if (obj is QuestRuntime quest)
            {
                QuestBegin(quest);
            }
            else if (obj is PlayerQuestManager player)
            {
                PlayerBegin(player.name);
            }
        }
        else if (kind == QuestDebuggerEvent.EventKind.End)
        {
            if (obj is Task)
            {
                TaskEnd();
            }
            else if (obj is QuestRuntime)
            {
                QuestEnd();
            }
            else if (obj is PlayerQuestManager)
            {
                PlayerEnd();
            }
        }
    }
    
    /// <summary>
    /// Clears only the per-frame player captures. The task stack and the quest hierarchy are left
    /// untouched.
    /// </summary>
    public static void FrameStart()
    {
        m_data.Clear();
    }

    /// <summary>
    /// Requires at least one open task, because the entry goes to the top of the stack.
    /// </summary>
    public static void AddTaskActions(TaskActionData actions)
    {
        if (!m_enabled)
        {
            return;
        }
        
        m_currentTasks.Last().Data.Add(actions);
    }

    public static void AddMessage(string message)
    {
        // Fixed-arity generic overloads all funnel into one formatter, passing m_null for the
        // unused slots.
        AddMessageInternal(message, m_null, m_null, m_null, m_null, m_null, m_null);
    }
    
    public static void AddMessage<A>(string messageFormat, A arg1)
    {
        
        AddMessageInternal(messageFormat, arg1, m_null, m_null, m_null, m_null, m_null);
    }
    
    public static void AddMessage<A, B>(string messageFormat, A arg1, B arg2)
    {
        AddMessageInternal(messageFormat, arg1, arg2, m_null, m_null, m_null, m_null);
    }
    
    public static void AddMessage<A, B, C>(string messageFormat, A arg1, B arg2, C arg3)
    {
        AddMessageInternal(messageFormat, arg1, arg2, arg3, m_null, m_null, m_null);
    }
    
    public static void AddMessage<A, B, C, D>(string messageFormat, A arg1, B arg2, C arg3, D arg4)
    {
        AddMessageInternal(messageFormat, arg1, arg2, arg3, arg4, m_null, m_null);
    }
    
    public static void AddMessage<A, B, C, D, E>(string messageFormat, A arg1, B arg2, C arg3, D arg4, E arg5)
    {
        AddMessageInternal(messageFormat, arg1, arg2, arg3, arg4, arg5, m_null);
    }
    
    public static void AddMessage<A, B, C, D, E, F>(string messageFormat, A arg1, B arg2, C arg3, D arg4, E arg5, F arg6)
    {
        AddMessageInternal(messageFormat, arg1, arg2, arg3, arg4, arg5, arg6);
    }

    /// <summary>
    /// Uses composite formatting with slots {0} to {5}. For example, ("{0} has {1}", "Q",
    /// new[]{1,2}) yields "Q has 1, 2", which is stored as a string entry in the innermost task.
    /// When capture is disabled it returns before any formatting.
    /// </summary>
    private static void AddMessageInternal<A, B, C, D, E, F>(string messageFormat, A arg1, B arg2, C arg3, D arg4, E arg5, F arg6)
    {
        if (!m_enabled)
        {
            return;
        }
        
        m_tmpStringBuilder.Clear();
        m_tmpStringBuilder.AppendFormat(messageFormat,
            MessageArg(arg1), MessageArg(arg2), MessageArg(arg3), MessageArg(arg4), MessageArg(arg5), MessageArg(arg6));
        m_currentTasks.Last().Data.Add(m_tmpStringBuilder.ToString());
    }

    /// <summary>
    /// Non-string enumerables are flattened into a comma-separated list of their elements' ToString
    /// values, so List{3,4,5} becomes "3, 4, 5" and an empty list becomes "". Strings are excluded
    /// because string itself is enumerable.
    /// </summary>
    private static object MessageArg<T>(T arg)
    {
        if (arg != null && (object)arg == m_null)
        {
            return m_null;
        }
        
        if (!(arg is string) && arg is IEnumerable enumerable)
        {
            m_tmpStringBuilderForArgs.Clear();
            bool first = true;
            foreach (object obj in enumerable)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    m_tmpStringBuilderForArgs.Append(", ");
                }
                m_tmpStringBuilderForArgs.Append(obj.ToString());
            }
            // Producing the string here means each argument is finished before the next argument
            // reuses the builder.
            return m_tmpStringBuilderForArgs.ToString();
        }

        return arg;
    }
    
    private static void PlayerBegin(string playerName)
    {
        m_currentPlayer = new QuestDebugger.PlayerDebugData(playerName);
    }
    
    private static void PlayerEnd()
    {
        m_data.Add(m_currentPlayer);
    }
    
    /// <summary>
    /// Resets the current quest, pushes its root task under the quest's name, and registers the
    /// quest in the hierarchy the first time it is seen.
    /// </summary>
    private static void QuestBegin(QuestRuntime quest)
    {
        m_currentQuest = new QuestDebugger.QuestDebugData(quest);
        TaskBegin(quest.Quest.name);
        EnsureQuestInfo(quest);
    }
    
    /// <summary>
    /// TaskEnd must run first: popping the root task writes QuestData into m_currentQuest, and Add
    /// then copies that struct into the player's list, so the reverse order would store the empty
    /// root.
    /// </summary>
    private static void QuestEnd()
    {
        TaskEnd();
        m_currentPlayer.Quests.Add(m_currentQuest);
    }

    private static void TaskBegin(string taskName)
    {
        m_currentTasks.Add(new QuestDebugger.TaskDebugData(taskName));
    }

    /// <summary>
    /// When the stack becomes empty, the popped task is the quest's root; otherwise it is nested as
    /// an entry of its parent task.
    /// </summary>
    private static void TaskEnd()
    {
        var data = m_currentTasks.Pop();
        if (m_currentTasks.Count == 0)
        {
            m_currentQuest.QuestData = data;
        }
        else
        {
            m_currentTasks.Last().Data.Add(data);
        }
    }

    /// <summary>
    /// Does nothing for a quest already in m_questInfos. Otherwise the quest starts as an orphan,
    /// and either line membership or a prerequisite clears that flag.
    /// </summary>
    private static void EnsureQuestInfo(QuestRuntime quest)
    {
        if (!m_questInfos.TryGetValue(quest, out var info))
        {
            info.Orphan = true;
            info.Children = new List<QuestRuntime>();
            
            // Is it part of a line ?
            var line = QuestLine.Find(quest.Quest, out var _);
            if (line != null)
            {
                // Adds the quest to its line's list, creating the list when needed, at the
                // position given by the line's own quest order.
                m_questLines.GetOrCreate(line).InsertSorted(quest, new QuestLineComparer()
                {
                    Line = line
                });
                info.Orphan = false;
            }

            quest.Quest.gameObject.TryGetComponent(out GameQuestConditions conditions);
            if (conditions != null)
            {
                // Is it a prerequisite of another quest ?
                if (conditions.Prerequisites.Count > 0)
                {
                    // Only the first prerequisite becomes the parent in the status tree.
                    var prerequisite = conditions.Prerequisites[0];
                    AddQuestToPrerequisite(quest, prerequisite);
                    info.Orphan = false;
                }
            }

            // Added after AddQuestToPrerequisite returns, so the parent chain is registered first
            // through recursion.
            m_questInfos.Add(quest, info);
        }
    }

    /// <summary>
    /// Uses the first tracked QuestManager that holds a runtime for the prerequisite. It registers
    /// that parent, then appends the child and writes the QuestInfo struct back into the
    /// dictionary. If no manager holds the prerequisite, no parent link is made.
    /// </summary>
    private static void AddQuestToPrerequisite(QuestRuntime quest, Quest prerequisite)
    {
        foreach (var manager in TrackingHandler<QuestManager>.Instances)
        {
            if (manager.TryGetInstance(prerequisite, out var parentQuest))
            {
                EnsureQuestInfo(parentQuest);
                if (m_questInfos.TryGetValue(parentQuest, out var info))
                {
                    info.Children.Add(quest);
                    m_questInfos[parentQuest] = info;
                }

                break;
            }
        }
    }

    
    
    
    /// <summary>
    /// Styles are created lazily here because GUI.skin is only usable inside an OnGUI call. Every
    /// Begin must be matched by its End in the same pass.
    /// </summary>
    private static void OnGui(bool hasInput)
    {
        if (m_scrollareaStyle == null)
        {
            m_scrollareaStyle = new GUIStyle(GUI.skin.box);
        }
        if (m_dropdownStyle == null)
        {
            m_dropdownStyle = new GUIStyle(GUI.skin.button);
            m_dropdownStyle.fixedWidth = 70f;
            m_dropdownStyle.margin = new RectOffset();
        }
        
        GUILayout.BeginHorizontal();
        GUILayout.BeginHorizontal(GUI.skin.box);
        GUILayout.Space(10f);
        m_scrollPosition = GUILayout.BeginScrollView(m_scrollPosition, m_scrollareaStyle);
        GUILayout.BeginVertical();

        m_textWriter.Clear();
        m_textWriter.AppendString("big", "Quest debugger screen");
        m_textWriter.Text.AppendLine().AppendLine();
        m_textWriter.AppendString("normal", "Quest color legend: ");
        m_textWriter.AppendString("activeQuest", "Active ");
        m_textWriter.AppendString("availableQuest", "Available ");
        m_textWriter.AppendString("completedQuest", "Completed ");
        m_textWriter.AppendString("skippedQuest", "Skipped");
        GUILayout.Label(m_textWriter.ToStringAndClear());

        // The "Open everything" label only arms m_overrideOpen; sections actually open during the
        // rest of this pass.
        if (GUILayout.Button(m_openAll ? "Close everything" : "Open everything"))
        {
            ToggleOpen();
        }

        GUILayout.Label("Quest debug for each of the players in the game:");

        foreach (var player in m_data)
        {
            // A player's section id is just the player name, and nested ids are built from it.
            if (OpenableSection(player.PlayerName, player.PlayerName, Color.white))
            {
                DrawPlayer(player);
                EndOpenableSection();
            }
        }

        GUILayout.Label("------------------------");
        DrawQuests();
        
        GUILayout.EndVertical();
        GUILayout.EndScrollView();
        GUILayout.Space(10f);
        GUILayout.EndHorizontal();
        
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        // Ends the one-pass open-all, leaving open exactly the sections IsOpen recorded during
        // this pass.
        m_overrideOpen = false;
    }
    
    /// <summary>
    /// Draws only the quests that are active, each under the id "player_questName", with its
    /// captured task tree inside.
    /// </summary>
    private static void DrawPlayer(QuestDebugger.PlayerDebugData player)
    {
        foreach (var quest in player.Quests)
        {
            if (quest.Quest.IsActive)
            {
                BeginContainer();
                
                var questGuid = BuildTaskId(player.PlayerName, quest.Quest.Quest.name);
                if (OpenableSection(questGuid, quest.Quest.Quest.name, m_activeQuestColor))
                {
                    DrawTask(quest.QuestData, questGuid);
                    EndOpenableSection();
                }
                
                EndContainer();
            }
        }
    }
    
    /// <summary>
    /// Orphans are drawn as roots first, then each quest line in sorted order. Children follow
    /// their parent recursively, so a quest that is both in a line and a child appears in both
    /// places.
    /// </summary>
    private static void DrawQuests()
    {
        m_textWriter.Clear();
        m_textWriter.AppendString("big", "Quest status");
        GUILayout.Label(m_textWriter.ToStringAndClear());
        
        GUILayout.Label("Orphaned quests:");
        foreach (var info in m_questInfos)
        {
            if (info.Value.Orphan)
            {
                DrawQuest(0, info.Key);
            }
        }
    
        foreach (var quests in m_questLines)
        {
            m_tmpStringBuilder.Clear();
            m_tmpStringBuilder.Append("Quest line ").Append(quests.Key.name).Append(":");
            GUILayout.Label(m_tmpStringBuilder.ToString());
            foreach (var quest in quests.Value)
            {
                DrawQuest(0, quest);
            }
        }
    }

    /// <summary>
    /// The button follows state priority: Complete when active, Activate when available, and Skip
    /// when neither skipped nor completed. The label style follows the same order, and children are
    /// indented four spaces per level.
    /// </summary>
    private static void DrawQuest(int indent, QuestRuntime quest)
    {
        GUILayout.BeginHorizontal();
        
        if (quest.IsActive)
        {
            if (GUILayout.Button("Complete", m_dropdownStyle))
            {
                // Runs the auto-complete inside the local player's context. The finally block
                // always ends that context, and an exception is only logged.
                foreach (var state in quest.Manager.States)
                {
                    if (state.Player == PlayerQuestManager.Local)
                    {
                        PlayerQuestManager.Local.BeginContext(state);
                        try
                        {
                            using (state.GetActions(quest).UseContext(PlayerQuestManager.Local, quest))
                            {
                                quest.Quest.DebugAutoComplete();
                            }
                        }
                        catch (Exception exc)
                        {
                            Debug.LogError(exc.Message);
                        }
                        finally
                        {
                            PlayerQuestManager.Local.EndContext(state);
                        }
                        break;
                    }
                }
                
                // Called after the loop, so it runs even when no state belongs to the local
                // player.
                quest.Manager.ForceUpdateQuests();
            }
        }
        else if (quest.IsAvailable)
        {
            if (GUILayout.Button("Activate", m_dropdownStyle))
            {
                quest.Manager.StartQuest(quest);
            }
        }
        else if (!quest.IsSkipped && !quest.IsCompleted)
        {
            if (GUILayout.Button("Skip", m_dropdownStyle))
            {
                quest.Skip();
                quest.Manager.ForceUpdateQuests();
            }
        }

        m_textWriter.Clear();
        
        string style = "normal";
        if (quest.IsActive)
        {
            style = "activeQuest";
        }
        else if (quest.IsAvailable)
        {
            style = "availableQuest";
        }
        else if (quest.IsSkipped)
        {
            style = "skippedQuest";
        }
        else if (quest.IsCompleted)
        {
            style = "completedQuest";
        }
        m_textWriter.SetStyle(style);
        
        for (int i = 0; i < indent; ++i)
        {
            m_textWriter.Text.Append("    ");
        }
        m_textWriter.Text.Append(quest.Quest.name);
        GUILayout.Label(m_textWriter.ToStringAndClear());

        GUILayout.EndHorizontal();

        // The indexer succeeds because every quest reachable here went through EnsureQuestInfo,
        // either as a key, as a line entry or as a child.
        foreach (var child in m_questInfos[quest].Children)
        {
            DrawQuest(indent + 1, child);
        }
    }

    /// <summary>
    /// Consecutive text and action entries are merged into one rich-text label. The pending text is
    /// flushed before each nested task so on-screen order matches record order, and child ids
    /// extend the parent id.
    /// </summary>
    private static void DrawTask(QuestDebugger.TaskDebugData task, string taskId)
    {
        foreach (var data in task.Data)
        {
            if (data is QuestDebugger.TaskDebugData td)
            {
                if (!m_textWriter.IsEmpty)
                {
                    GUILayout.Label(m_textWriter.ToStringAndClear());
                }
                var childTask = BuildTaskId(taskId, td.TaskName);
                if (OpenableSection(childTask, td.TaskName, Color.white))
                {
                    DrawTask(td, childTask);
                    EndOpenableSection();
                }
            }
            else if (data is TaskActionData actions)
            {
                if (!m_textWriter.IsEmpty)
                {
                    m_textWriter.Text.AppendLine();
                }
                m_textWriter.SetStyle("normal");
                m_textWriter.Text.Append("Adding action: ").Append(actions.TaskDescription.Description);
            }
            else if (data is string textLine)
            {
                if (!m_textWriter.IsEmpty)
                {
                    m_textWriter.Text.AppendLine();
                }
                
                // A "  >" prefix selects the sub style and a "!" prefix selects the info style.
                // Length checks guard the span slices for short lines.
                if (textLine.Length >= 3 && textLine.AsSpan(0, 3).Equals("  >", StringComparison.Ordinal))
                {
                    m_textWriter.SetStyle("sub");
                }
                else if (textLine.Length >= 1 && textLine.AsSpan(0, 1).Equals("!", StringComparison.Ordinal))
                {
                    m_textWriter.SetStyle("info");
                }
                else
                {
                    m_textWriter.SetStyle("normal");
                }
                
                m_textWriter.Text.Append(textLine);
            }
        }

        if (!m_textWriter.IsEmpty)
        {
            GUILayout.Label(m_textWriter.ToStringAndClear());
        }
    }

    /// <summary>
    /// Indents its content by 10 pixels; each call must be paired with EndContainer.
    /// </summary>
    private static void BeginContainer()
    {
        GUILayout.BeginHorizontal();
        GUILayout.Space(10f);
        GUILayout.BeginVertical();
    }

    private static void EndContainer()
    {
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// The open state is read before the click is handled, so a toggle shows on the next pass. When
    /// this returns true it has begun a container, and the caller must call EndOpenableSection.
    /// </summary>
    private static bool OpenableSection(string identifier, string text, Color textColor)
    {
        GUI.contentColor = textColor;
        
        bool isOpen = IsOpen(identifier);
        GUILayout.BeginHorizontal();
        bool dropDownClicked = GUILayout.Button(isOpen ? "v" : "+", m_dropdownStyle);
        GUILayout.Label(text);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        if (dropDownClicked)
        {
            ToggleOpen(identifier);
        }

        // Restores white so content drawn after the header is not tinted.
        GUI.contentColor = Color.white;
        
        if (isOpen)
        {
            BeginContainer();
        }

        return isOpen;
    }

    private static void EndOpenableSection()
    {
        EndContainer();
    }

    /// <summary>
    /// During the override pass, every id drawn is recorded as open, so the sections stay expanded
    /// afterwards.
    /// </summary>
    private static bool IsOpen(string identifier)
    {
        if (m_overrideOpen)
        {
            m_openedData.Add(identifier);
            return true;
        }

        return m_openedData.Contains(identifier);
    }

    private static void ToggleOpen(string identifier)
    {
        if (m_openedData.Contains(identifier))
        {
            m_openedData.Remove(identifier);
        }
        else
        {
            m_openedData.Add(identifier);
        }
    }

    /// <summary>
    /// Closing clears all ids at once. Opening only arms the override, because ids of sections not
    /// yet drawn are unknown until OnGui reaches them.
    /// </summary>
    private static void ToggleOpen()
    {
        if (m_openAll)
        {
            m_openedData.Clear();
			m_openAll = false;
        }
        else
        {
            m_overrideOpen = true;
            m_openAll = true;
        }
    }

    /// <summary>
    /// Joins the ids with an underscore; for example, ("P1", "Intro") gives "P1_Intro". It shares
    /// m_tmpStringBuilder, so the result must be taken before that builder is reused.
    /// </summary>
    private static string BuildTaskId(string parentTaskId, string childTaskId)
    {
        m_tmpStringBuilder.Clear();
        m_tmpStringBuilder.Append(parentTaskId);
        m_tmpStringBuilder.Append("_");
        m_tmpStringBuilder.Append(childTaskId);
        return m_tmpStringBuilder.ToString();
    }
}
