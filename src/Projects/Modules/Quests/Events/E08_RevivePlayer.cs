/*
 * Guides revival tasks from both sides. A dead player is shown the players who carry the revival
 * tool, or is told that others need the tool. A living player who sees dead teammates, ordered by
 * the distance comparer, is told to revive them, or to fetch the tool from the drillship if they
 * have one and from the submarine if not. The event completes when nobody needs reviving.
 */
using System;
using System.Linq;
using UnityEngine;
using Dorvoria.Unity.Quests.Runtime;
using Object = UnityEngine.Object;

public class E08_RevivePlayer : EventQuest
{
    [SerializeField, NotNull]
    private ItemDefinition m_revivalTool;
    
    [SerializeField, NotNull]
    private TaskDescription m_othersCanReviveYou;

    [SerializeField, NotNull]
    private TaskDescription m_othersNeedToolToReviveYou;

    [SerializeField, NotNull]
    private TaskDescription m_reviveOthers;
    
    [SerializeField, NotNull]
    private TaskDescription m_getReviveToolFromDrillship;
    
    [SerializeField, NotNull]
    private TaskDescription m_getReviveToolFromSubmarine;

    public override QuestState UpdateProgress(bool isActive)
    {
        // The dead-player branch runs first, so a dead player never gets revive-others tasks.
        if (DorvoriaQuestContext.PlayerBinding.Health.IsDead)
        {
            // Holding at least one revival tool qualifies a player; the players found are passed
            // as the task's targets.
            if (DorvoriaQuestContext.PlayerBinding.TryFindPlayersWith(
                new InventoryItem(m_revivalTool, 1), out var players))
            {
                Actions.Add(m_othersCanReviveYou, Progress.False, null,
                    players);
            }
            else
            {
                Actions.Add(m_othersNeedToolToReviveYou, Progress.False);
            }
            
            return QuestState.Active;
        }

        if (DorvoriaQuestContext.PlayerBinding.TryGetOtherPlayers(p => p.Health.IsDead,
            QuestBindingExtensions.DistanceComparer, out var selection))
        {
            // Only the player's own inventory is checked, and one tool is enough.
            if (DorvoriaQuestContext.PlayerBinding.Inventory.Contains(m_revivalTool, 1))
            {
                Actions.Add(m_reviveOthers, Progress.False, null,
                    selection);
            }
            else if (DorvoriaQuestContext.PlayerBinding.Drillship != null)
            {
                Actions.Add(m_getReviveToolFromDrillship, Progress.False, null,
                    selection);
            }
            else
            {
                Actions.Add(m_getReviveToolFromSubmarine, Progress.False, null,
                    selection);
            }

            return QuestState.Active;
        }

        // Usually dead players get revived so quest continues
        // This branch just ensures that quest does not fail in edge cases
        return QuestState.Completed;
    }
}
