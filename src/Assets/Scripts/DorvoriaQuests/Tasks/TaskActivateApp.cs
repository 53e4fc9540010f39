/*
 * Quest task that drives the player to put a hand-computer app into the wanted on or off state.
 * The hand computer must be the active tool first whenever the app state has to change or
 * equipping is requested. Each OnUpdateProgress call adds at most one hint action and returns
 * false until the state matches, and it also returns false when the player has no
 * HandComputerRuntime.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class TaskActivateApp : TaskScript<TaskActivateApp.Data>
{
    [Serializable] public struct Data
    {
        [NotNull] public ComputerAppItem AppItem;
        public bool ActivateApp;
        public bool EquipHandComputer;
    }

    [SerializeField, NotNull] private ToolItemDefinition m_handComputerTool;
    [SerializeField, NotNull] private TaskDescription m_equipHandComputer;
    [SerializeField, NotNull] private TaskDescription m_activateApp;
    [SerializeField, NotNull] private TaskDescription m_deactivateApp;

    public bool UpdateProgress(in Data data)
    {
        return base.UpdateProgress(in data);
    }

    public bool UpdateProgress(ComputerAppItem appItem, bool activate, bool equipHandComputer)
    {
        var data = new Data
        {
            AppItem = appItem,
            ActivateApp = activate,
            EquipHandComputer = equipHandComputer
        };
        return UpdateProgress(in data);
    }

    protected override bool OnUpdateProgress(in Data data)
    {
        if (QuestBehaviour.Player.TryGetComponentSafe<HandComputerRuntime>(out var runtime))
        {
            var isAppActive = runtime.IsOn(data.AppItem);

            // An explicit equip request needs the tool even when the app is already in the wanted
            // state.
            if (data.ActivateApp != isAppActive || data.EquipHandComputer)
            {
                if (runtime.User.ActiveToolItem != m_handComputerTool)
                {
                    Actions.Add(m_equipHandComputer, m_handComputerTool);
                    return false;
                }
            }

            // Reached only with the hand computer in hand whenever a change is needed.
            if (data.ActivateApp && !isAppActive)
            {
                Actions.Add(m_activateApp, data.AppItem);
                return false;
            }

            if (!data.ActivateApp && isAppActive)
            {
                Actions.Add(m_deactivateApp, data.AppItem);
                return false;
            }

            return true;
        }

        return false;
    }
}
