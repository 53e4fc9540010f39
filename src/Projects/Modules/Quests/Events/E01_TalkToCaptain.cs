/*
 * Builds this update's task list for getting a player to talk to the captain. The event completes
 * when another quest is active, when the essentials-missing precondition is active, or when no
 * quest is available. A player without a drillship is first sent into the submarine and then to
 * the captain. A player with a drillship is pointed at the nearest radio module on it; if the
 * drillship has no radio, the player is sent into the submarine to talk in person. EnterSubmarine
 * adds its own task when the player is outside, so the talk task is only added when it returns
 * true.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorvoria.Unity.Quests.Runtime;

public class E01_TalkToCaptain : EventQuest
{
    [SerializeField, NotNull]
    private List<ItemDefinition> m_radioModules;
    
    [SerializeField, NotNull]
    private TaskDescription m_talkDirectly;

    [SerializeField, NotNull]
    private TaskDescription m_talkMissingRadio;

    [SerializeField, NotNull]
    private TaskDescription m_talkRadio;

    [SerializeField, NotNull]
    private TaskDescription m_enterSubmarine;

    public override QuestState UpdateProgress(bool isActive)
    {
        if (QuestBehaviour.Quest.Manager.HasActiveQuest || QuestBehaviour.Quest.Manager.IsActive(DorvoriaQuestContext
                .SceneBinding.Preconditions.EssentialsMissing))
        {
            return QuestState.Completed;
        }

        if (!QuestBehaviour.Quest.Manager.HasAvailableQuest)
        {
            return QuestState.Completed;
        }

        // Each branch adds exactly one task per update: either the enter-submarine task or one of
        // the talk tasks.
        if (DorvoriaQuestContext.PlayerBinding.Drillship == null)
        {
            if (EnterSubmarine())
            {
                Actions.Add(m_talkDirectly, Progress.False,
                    m_talkDirectly.GetMarkerStatic(DorvoriaQuestContext.SceneBinding.Captain));
            }
        }
        else
        {
            if (!TryGetRadio(out var radio))
            {
                if (EnterSubmarine())
                {
                    Actions.Add(m_talkMissingRadio, Progress.False,
                        m_talkDirectly.GetMarkerStatic(DorvoriaQuestContext.SceneBinding.Captain));
                }
            }
            else
            {
                Actions.Add(m_talkRadio, Progress.False, radio.netIdentity);
            }
        }

        return QuestState.Active;
    }
    
    private bool EnterSubmarine()
    {
        // The player's position is tested against the submarine interior with a 0.01 tolerance;
        // when the player is outside, the enter task gets a waypoint marker on the inside path and
        // false is returned.
        if (!DorvoriaQuestContext.SceneBinding.SubmarineInterior.Contains(QuestBehaviour.Player.transform.position, 0.01f))
        {
            Actions.Add(m_enterSubmarine, Progress.False,
                DorvoriaQuestContext.SceneBinding.SubmarinePathInside.Waypoints.GetMarkerWaypoint("", 4f));
            return false;
        }

        return true;
    }

    private bool TryGetRadio(out ItemObject radio)
    {
        // The helper is seeded with the player's position, and each drillship module whose item is
        // in m_radioModules is offered to it; Result is the nearest match, or null when no module
        // matched. DrillshipRuntime is read without a null check, and this is only called on the
        // branch where Drillship is not null.
        var helper = new ClosestHelper<ItemObject>(QuestBehaviour.Player.transform.position);
        var drillship = DorvoriaQuestContext.PlayerBinding.DrillshipRuntime;

        foreach (var module in drillship.Modules)
        {
            if (m_radioModules.Contains(module.Key.Item))
                helper.Include(module.Key);
        }

        radio = helper.Result;
        
        return radio != null;
    }
}
