/*
 * Keeps a player's surface facility supplied with power, checked in three tiers each update.
 * First, if the energy of the fuel in facility cargo is under m_lowFuelCount, the player is told
 * to mine enough of the first fuel item and then place it. Second, if the facility is operational
 * but its online cargo holds no fuel, the nearest packable fuel cargo is to be deployed. Third, if
 * energy is low, packed power plants are to be deployed first, then the nearest opened energy
 * consumer is to be packed. Without a drillship, or with the facility not on the surface, an
 * active quest aborts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Dorvoria.Unity.Assets;
using Dorvoria.Unity.Quests.Runtime;

public class E04_Energy : EventQuest
{
    [SerializeField]
    [Tooltip("How much fuel is low fuel (taking into account fuel efficiency stat)")]
    private float m_lowFuelCount = 5;

    [SerializeField]
    [Tooltip("How much fuel to mine (taking into account fuel efficiency stat)")]
    private float m_mineFuelCount = 20;

    [SerializeField]
    [Range(0, 1)]
    [Tooltip("Low energy warning threshold (when balance negative and energy level under this number)")]
    private float m_balanceThreshold = 0.25f;

    [SerializeField]
    private ItemStat m_fuelEnergyStat;
    
    [SerializeField, NotNull]
    private List<ItemDefinition> m_fuel;

    [SerializeField, NotNull]
    private TaskDescription m_fuelLow;

    [SerializeField, NotNull]
    private TaskDescription m_fuelLowOnline;

    [SerializeField, NotNull]
    private TaskDescription m_energyLow;
    
    [SerializeField, NotNull]
    private TaskDescription m_packConsumer;

    [SerializeField, NotNull]
    private TaskDeploy m_taskDeploy;

    [SerializeField, NotNull]
    private TaskPlaceItems m_taskPlace;

    [SerializeField, NotNull] 
    private TaskMine m_taskMine;

    public override QuestState UpdateProgress(bool isActive)
    {
        if (DorvoriaQuestContext.PlayerBinding.Drillship == null ||
            !DorvoriaQuestContext.SceneBinding.Preconditions.UpdateProgress(Precondition.FacilityOnSurface))
        {
            return isActive ? QuestState.Aborted : QuestBehaviour.Quest.State;
        }

        // Fuel is weighed by energy rather than raw count; for example, 3 units at an energy stat
        // of 1.5 give 4.5, which is under the default 5, so the low-fuel tier runs.
        if (CalculateFuelEnergy(DorvoriaQuestContext.PlayerBinding.FacilityCargo, m_fuel, m_fuelEnergyStat) <
            m_lowFuelCount)
        {
            Actions.Add(m_fuelLow, Progress.False, (NetworkIdentity)null);
            
            using (m_tmpList.Temporary())
            {
                // Only m_fuel[0] is mined. For example, 20 / 1.5 = 13.33, and CeilToInt makes it
                // 14 units; an energy stat of 0 would divide by zero.
                var count = Mathf.CeilToInt(m_mineFuelCount / GetItemEnergy(m_fuel[0], m_fuelEnergyStat));
                m_tmpList.Add(new InventoryItem(m_fuel[0], count));

                // Placing is only driven after the mine task reports done; until then only the
                // mine task is updated.
                if (!m_taskMine.UpdateProgress(m_tmpList))
                    return QuestState.Active;
                
                m_taskPlace.UpdateProgress(m_tmpList);
            }

            return QuestState.Active;
        }

        if (IsOperational(DorvoriaQuestContext.PlayerBinding.Facility) &&
            !ItemHelper.HasAnyItem(m_fuel, DorvoriaQuestContext.PlayerBinding.FacilityOnlineCargo))
        {
            Actions.Add(m_fuelLowOnline, Progress.False, (NetworkIdentity)null);

            // The low-fuel-online task is always added here; a deploy task is added on top only
            // when the nearest fuel cargo has a PackableModule.
            var fuel = ItemHelper.FindClosestCargo(
                DorvoriaQuestContext.PlayerBinding.FacilityCargo, m_fuel, QuestBehaviour.Player.transform.position);

            if (fuel.TryGetComponentSafe<PackableModule>(out var packable))
            {
                m_taskDeploy.UpdateProgress(packable);
                return QuestState.Active;
            }
            
            return QuestState.Active;
        }

        if (DorvoriaQuestContext.PlayerBinding.Facility.TryGetComponentSafe<TrainRuntime>(out var runtime) &&
            HasLowEnergy(runtime))
        {
            Actions.Add(m_energyLow, Progress.False, (NetworkIdentity)null);
            
            // Modules are visited in order, and the method returns at the first packed power plant
            // whose deploy task is not yet done, so packed plants are deployed one at a time
            // before any consumer is suggested.
            foreach (var module in DorvoriaQuestContext.PlayerBinding.Facility.GetModules())
            {
                if (module.TryGetComponentSafe<PowerPlant>(out _) && 
                    module.TryGetComponentSafe<PackableModule>(out var packable) &&
                    !packable.IsOpened)
                {
                    if (!m_taskDeploy.UpdateProgress(packable))
                        return QuestState.Active;
                }
            }

            // Only consumers that are packable and currently opened are candidates; the nearest
            // one names its item in the pack task, and with no candidate the task is added without
            // a target.
            var helper = new ClosestHelper<GridModule>(QuestBehaviour.Player.transform.position);
            
            foreach (var module in DorvoriaQuestContext.PlayerBinding.Facility.GetModules())
            {
                if (helper.CanInclude(module) &&
                    module.TryGetComponentSafe<EnergyConsumer>(out _) &&
                    module.TryGetComponentSafe<PackableModule>(out var packable) && 
                    packable.IsOpened)
                {
                    helper.Include(module);
                }
            }

            if (helper.Result != null)
                Actions.Add(m_packConsumer, (Definition)helper.Result.Item, Progress.False, helper.Result.netIdentity);
            else
                Actions.Add(m_packConsumer, Progress.False, (NetworkIdentity)null);

            return QuestState.Active;
        }

        // Reached only when no tier applies; an inactive quest keeps its state instead of being
        // completed.
        return isActive ? QuestState.Completed : QuestBehaviour.Quest.State;
    }

    private bool HasLowEnergy(TrainRuntime runtime)
    {
        // Low means below the required level, or draining with consumption more than 0.1 above
        // production while the level is under m_balanceThreshold. For example, consumption 2.0,
        // production 1.8 and level 0.2 give 2.0 > 1.9 and 0.2 < 0.25, so energy is low.
        return runtime.EnergyLevel < DorvoriaQuestContext.SceneBinding.Preconditions.RequiredEnergyLevel ||
               (runtime.EnergyConsumption > runtime.EnergyProduction + 0.1f) && runtime.EnergyLevel < m_balanceThreshold;
    }
    
    private static bool IsOperational(Drillship drillship)
    {
        // A facility with no Train component counts as operational; one that has a Train counts
        // only while deployed or after it has finished.
        return !drillship.TryGetComponentSafe<Train>(out var runtime) ||
               runtime.State == TrainState.Deploy || runtime.HasFinished;
    }

    /// <summary>
    /// Static, so every instance shares this one list; each use is wrapped in a Temporary scope.
    /// </summary>
    private static readonly List<InventoryItem> m_tmpList = new List<InventoryItem>(4);
    
    private static float CalculateFuelEnergy(InventoryBase inventory, List<ItemDefinition> fuel,
        ItemStat fuelStat)
    {
        var result = 0f;
        
        foreach (var item in fuel)
        {
            // Amounts are read with an int.MaxValue cap and summed across every listed fuel item.
            var amount = inventory.GetAmount(item, int.MaxValue);
			
            if (amount > 0)
                result += amount * GetItemEnergy(item, fuelStat);
        }

        return result;
    }

    private static float GetItemEnergy(ItemDefinition item, ItemStat fuelStat)
    {
        // A null stat, or an item without that stat, counts as 1 energy per unit; so does a value
        // that GetValueOrDefault cannot return as a float.
        return fuelStat != null && item.Stats.TryGet(fuelStat, out var propertyValue)
            ? propertyValue.GetValueOrDefault(PropertyType.Float, 1f)
            : 1f;
    }
}
