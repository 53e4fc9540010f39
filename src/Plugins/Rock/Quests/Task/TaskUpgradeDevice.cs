/*
 * Task for getting an upgraded device onto the player's facility. It completes as soon as any
 * listed upgraded device is found. Otherwise it picks a module of the base device to upgrade, or
 * hands off to the build task when none exists. For that module it runs the produce and take-items
 * subtasks over the upgrade cost. Once both pass, it adds an upgrade action that carries the
 * module's upgrade progress. The same found-device check also serves as the quest skip condition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rock.Quests
{
    public class TaskUpgradeDevice : TaskScript<TaskUpgradeDevice.Arguments>, IQuestSkipCondition
    {
        [NotNull][SerializeField] private TaskDescription m_upgradeAction = default;
        [NotNull][SerializeField] private TaskBuildModules m_taskBuild = default;
        [NotNull][SerializeField] private TaskProduce m_taskProduce = default;
        [NotNull][SerializeField] private TaskTakeItems m_taskTakeItems = default;

        bool IQuestSkipCondition.SkipCondition()
        {
            // Uses the root arguments, so the quest is skipped by the same check that completes
            // the task.
            return ModuleHelper.FindModule(DorvoriaQuestContext.PlayerBinding.Facility, GetRootArguments().UpgradedDevices) != null;
        }

        [Serializable]
        public struct Arguments
        {
            [NotNull]
            [Tooltip("Device to upgrade")]
            public ItemObject DeviceToUpgradePrefab;
            [NotNull]
            [Tooltip("Task is completed when any of following devices are present on the drillship")]
            public List<ItemDefinition> UpgradedDevices;
        }
        
        protected override bool OnUpdateProgress(in Arguments args)
        {
            if (ModuleHelper.FindModule(DorvoriaQuestContext.PlayerBinding.Facility, args.UpgradedDevices) != null)
            {
                return true;
            }
            
            var buildingModule = GetModuleToUpgrade(args.DeviceToUpgradePrefab);
            if (buildingModule == null)
            {
                // With no base module present, progress goes to the build task for one of the
                // upgraded devices directly.
                return m_taskBuild.UpdateProgress(args.UpgradedDevices);
            }
            
            // m_tmpItems is a reused field, so the cost list is only built and used inside this
            // scope.
            using (m_tmpItems.Temporary())
            {
                var upgradable = buildingModule.GetComponent<Upgradable>();
                
                foreach (var item in upgradable.Cost)
                {
                    m_tmpItems.Add(item);
                }

                // The items are produced first, then taken; either subtask returning false ends
                // this update without the upgrade action.
                if (m_taskProduce.UpdateProgress(in m_tmpItems) == false)
                {
                    return false;
                }
                
                if (m_taskTakeItems.UpdateProgress(m_tmpItems) == false)
                {
                    return false;
                }
                
                // UpgradedDevices[0] is used as the upgrade result in the action, so the list
                // needs at least one entry here.
                Actions.Add(m_upgradeAction, args.DeviceToUpgradePrefab.Item, args.UpgradedDevices[0],
                    Progress.Continuous(upgradable.UpgradeProgress), buildingModule.netIdentity);
                
                // device not present, but we're upgrading it on survivor drillship
                return false;
            }
        }

        private GridModule GetModuleToUpgrade(ItemObject item)
        {
            // Every matching module is a candidate here, ranked by distance from the player.
            var nearestNonUpgraded 
                = new ClosestHelper<GridModule>(QuestBehaviour.Player.transform.position);
            
            // Modules already upgrading are scored by remaining work, 1 - UpgradeProgress; e.g.
            // progress 0.8 gives a score of 0.2.
            var upgradedClosest = new ClosestHelper<GridModule>() 
            {
                ResultMetric = float.MaxValue
            };
            
            foreach (var module in DorvoriaQuestContext.PlayerBinding.Facility.GetModules())
            {
                // Only modules with the same item and variant key as the prefab qualify.
                if (module.Item != item.Item || module.VariantKey != item.VariantKey)
                {
                    continue;
                }
                
                if (module.TryGetComponent<Upgradable>(out var upgradable) == false)
                {
                    continue;
                }

                if (upgradable.IsUpgrading)
                {
                    upgradedClosest.Include(module, 1.0f - upgradable.UpgradeProgress);
                }

                // Upgrading modules are added here too, so this result covers every matching
                // upgradable module.
                nearestNonUpgraded.Include(module);
            }

            // A module already being upgraded is preferred; the nearest one is used only when none
            // is upgrading.
            return upgradedClosest.Result ?? nearestNonUpgraded.Result;
        }

        /// <summary>
        /// Editor validation passes while no prefab is set. Otherwise the prefab needs Upgradable,
        /// and its upgrade item must be in UpgradedDevices so that the found-device check can
        /// complete the task.
        /// </summary>
        [Validate]
        protected ValidationErrors Validate()
        {
            var args = GetRootArguments();

            if (args.DeviceToUpgradePrefab == null)
            {
                return ValidationErrors.None;
            }

            if (args.DeviceToUpgradePrefab.TryGetComponent<Upgradable>(out var upgradable) == false)
            {
                return nameof(Arguments.DeviceToUpgradePrefab) + " must have " + nameof(Upgradable) + " component";
            }
            
            if (upgradable.Upgrade != null && upgradable.Upgrade.Item != null && args.UpgradedDevices.Contains(upgradable.Upgrade.Item) == false)
            {
                return nameof(Arguments.UpgradedDevices) + " must include " + upgradable.Upgrade.Item.name;
            }
            
            return ValidationErrors.None;
        }

        /// <summary>
        /// Scratch list for the upgrade cost, filled and passed to the subtasks in
        /// OnUpdateProgress.
        /// </summary>
        private List<InventoryItem> m_tmpItems = new List<InventoryItem>();
    }
}
