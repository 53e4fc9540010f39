/*
 * Checks that the player's drillship carries at least one module from each configured group. The
 * event completes when every group is covered; otherwise it adds a task for the first uncovered
 * group. Without a drillship, an active quest aborts and an inactive one keeps its current state.
 */
using UnityEngine;

public class E03_Essentials : EssentialEventQuest
{
    [SerializeField]
    private QuestModuleGroup[] m_groups = EmptyArray<QuestModuleGroup>.Value;

    public override QuestState UpdateProgress(bool isActive)
    {
        if (DorvoriaQuestContext.PlayerBinding.Drillship == null)
        {
            return isActive ? QuestState.Aborted : QuestBehaviour.Quest.State;
        }

        if (!HandleModules())
        {
            return QuestState.Active;
        }
        
        return QuestState.Completed;
    }

    private bool HandleModules()
    {
        var missingGroups = GetMissingGroups(DorvoriaQuestContext.PlayerBinding.DrillshipRuntime, m_groups);

        if (missingGroups.IsEmpty)
            return true;
        
        // Only the first missing group in array order gets a task; for example, with groups 0 and
        // 2 missing, only group 0 is shown until it is covered.
        for (var g = 0; g < m_groups.Length; g++)
            if (missingGroups[g])
            {
                var group = m_groups[g];
                AddMissionModulesAction(group.Modules, group.MissingDescription);
                return false;
            }
        return true;
    }
    
    private static BitField64 GetMissingGroups(TrainRuntime drillship, QuestModuleGroup[] groups)
    {
        // Lowest(n) starts with the lowest n bits set, marking every group as missing; a bit is
        // cleared when the drillship's object items contain any of that group's modules.
        var result = BitField64.Lowest(groups.Length);
        var objectItems = drillship.ObjectItems;
        
        for (var g = 0; g < groups.Length; g++)
            if (objectItems.ContainsAnyKey(groups[g].Modules.GetArrayEnumerator()))
                result[g] = false;

        return result;
    }
}
