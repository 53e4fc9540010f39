/*
 * Runs a quest step that is done as soon as any one of the listed upgrades is installed on the
 * drillship. Both the skip condition and the progress update decide this through
 * HasAnyUpgradeInstalled. Until then, the step waits on a produce subtask for the first listed
 * upgrade. It then points the player at the nearest matching module, or at the first segment when
 * none is found, to install it.
 */
using System.Collections.Generic;
using Rock;
using Rock.Networking;
using UnityEngine;
using UnityEngine.Networking;

public class TaskInstallUpgrade : TaskScript<ItemDefinition[]>, IQuestSkipCondition
{
    [NotNull, SerializeField] private List<ItemDefinition> m_installThroughModules;
    [NotNull, SerializeField] private TaskProduceAndTake m_taskProduce;

    [NotNull, SerializeField] private TaskDescription m_installUpgradeAction;
    [NotNull, SerializeField] private TaskDescription m_installUpgradeCoreAction;
    [NotNull, SerializeField] private TaskDescription m_installUpgradeOthers;

    bool IQuestSkipCondition.SkipCondition()
    {
        var upgrades = GetRootArguments();
        return HasAnyUpgradeInstalled(upgrades);
    }

    private static bool HasAnyUpgradeInstalled(ItemDefinition[] upgrades)
    {
        // An empty list counts as installed, so the step finishes at once. This also keeps
        // upgrades[0] from being reached with an empty array.
        if (upgrades.Length == 0) return true;
        // When the drillship has no TrainUpgrades component, nothing counts as installed.
        if (!DorvoriaQuestContext.PlayerBinding.Drillship.TryGetComponentSafe<TrainUpgrades>(out var upgradeState))
        {
            return false;
        }

        foreach (var upgrade in upgrades)
        {
            if (upgradeState.IsInstalled(upgrade)) return true;
        }

        return false;
    }

    protected override bool OnUpdateProgress(in ItemDefinition[] upgrades)
    {
        if (HasAnyUpgradeInstalled(upgrades)) return true;
        // Only the first upgrade is produced and pointed to, though installing any listed upgrade
        // completes the step.
        var upgradeItem = upgrades[0];
        if (!m_taskProduce.UpdateProgress(new InventoryItem(upgradeItem, 1))) return false;
        var module = ModuleHelper.FindModule(DorvoriaQuestContext.PlayerBinding.Drillship, m_installThroughModules, QuestBehaviour.Player.transform);
        NetworkIdentity target = module != null ? module.netIdentity : DorvoriaQuestContext.PlayerBinding.FirstSegment;
        if (DorvoriaQuestContext.PlayerBinding.IsForOthers(new InventoryItem(upgradeItem, 1), out var group))
        {
            Actions.Add(m_installUpgradeOthers, upgradeItem, Progress.False, target, group);
        }
        else
        {
            // Module wording is used when a module was found; the core wording pairs with the
            // first-segment fallback.
            var description = module != null ? m_installUpgradeAction : m_installUpgradeCoreAction;
            Actions.Add(description, upgradeItem, Progress.False, target);
        }

        return false;
    }
}
