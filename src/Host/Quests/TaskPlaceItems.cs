using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rock;
using UnityEngine.Networking;
using Dorvoria.Vehicle;

/// <summary>
/// Task for putting items into cargo containers
/// </summary>
public class TaskPlaceItems : TaskScriptList<InventoryItem>, IQuestSkipCondition
{
    /// <summary>
    /// Progress text and information, when item is already part of the items fetched
    /// </summary>
    [SerializeField, NotNull]
    private TaskDescription m_placeAction = null;
    
    /// <summary>
    /// Progress text and information, when item can placed in crew's cargo - 
    /// however planned to be used by another player
    /// </summary>
    [SerializeField, NotNull] 
    private TaskDescription m_placeActionOthers = null;

    /// <summary>
    /// Progress text and information, when cargo is full
    /// </summary>
    [SerializeField, NotNull]
    private TaskDescription m_cargoFullAction = null;
    
    /// <summary>
    /// Progress text during traveling to item locations
    /// </summary>
    [SerializeField, NotNull]
    private TaskDescription m_findAction = null;
    
    /// <summary>
    /// Progress text and information, when item needs to be transported to cargo
    /// from another one
    /// </summary>
    [SerializeField, NotNull]
    private TaskDescription m_takeItems = null;
    
    /// <summary>
    /// If true, task is fulfilled only by putting the items into online cargo
    /// </summary>
    [SerializeField, Tooltip("If true, task is fulfilled only by putting the " +
        "items into online cargo")]
    private bool m_placeOnline = false;

    // Temps
    static Progress[] m_tmpProgress = new Progress[4];

    #region IQuestSkipCondition

    /// <summary>
    /// Function to determine, if the script is to be skipped
    /// </summary>
    /// <returns>True, if the task is finished already</returns>
    bool IQuestSkipCondition.SkipCondition()
    {
        var items = GetRootArguments();
        
        InventoryBase inventory = m_placeOnline
            ? DorvoriaQuestContext.PlayerBinding.FacilityOnlineCargo
            : DorvoriaQuestContext.PlayerBinding.FacilityCargo;

        return items.CalculateProgress(inventory, ref m_tmpProgress);
    }

    #endregion
    
    #region TaskScript<InventoryItem>, ITaskScript
    /// <summary>
    /// Updates task progress based on local satisfaction, build action is proposed
    /// in all other cases
    /// </summary>
    /// <param name="items">List whose content determine which items shall be placed</param>
    /// <returns>True, if the task is completed</returns>
    protected override bool OnUpdateProgress(in List<InventoryItem> items)
    {
        Cargo cargo = DorvoriaQuestContext.PlayerBinding.FacilityCargo;
        OnlineCargo onlineCargo = DorvoriaQuestContext.PlayerBinding.FacilityOnlineCargo;
        
        if (m_placeOnline && items.CalculateProgress(
            DorvoriaQuestContext.PlayerBinding.FacilityOnlineCargo, ref m_tmpProgress))
            return true;
        if (!m_placeOnline && items.CalculateProgress(
            DorvoriaQuestContext.PlayerBinding.FacilityCargo, ref m_tmpProgress))
            return true;
        
        for (int index = 0; index < items.Count; index++)
        {
            var item = items[index];
            var progress = m_tmpProgress[index];
            if (progress.IsCompleted)
            {
                Actions.Add(m_placeAction, item.Item, progress);
            }
            else
            {
                InventoryBase chest = FindAcceptingOnlineCargo(onlineCargo, item);
                if (chest == null) // Both local and drillship is full
                {
                    Actions.Add(m_cargoFullAction, Progress.False);
                }
                else if (DorvoriaQuestContext.PlayerBinding.IsForOthers(item, 
                    out TaskActionPlayers players))
                {
                    Actions.Add(m_placeActionOthers, item.Item, progress, 
                        chest.TryGetComponentSafe<NetworkIdentity>(), players);
                }
                else
                {
                    // Determine how many items are missing in the target inventory
                    // and pick from own inventory or don't steal from helpers with
                    // other quest item missions.
                    int progressCount = progress.RemainingStepCount;
                    int countOnPlayer = DorvoriaQuestContext.PlayerBinding.Inventory.GetAmount(item.Item, progressCount);

                    if (countOnPlayer > 0)
                    {
                        Actions.Add(m_placeAction, item.Item, progress,
                            chest.TryGetComponentSafe<NetworkIdentity>());
                    }
                    else if (TryFindContainingOfflineCargo(onlineCargo, cargo, item, 
                        out InventoryBase closestChest))
                    {
                        Actions.Add(m_takeItems,item.Item, 
                            Progress.Discrete(countOnPlayer, progressCount), 
                            closestChest.TryGetComponentSafe<NetworkIdentity>());
                    }
                    else
                    {
                        Actions.Add(m_findAction, item.Item, progress);
                    }
                }
            }
        }

        return false;
    }

    private static InventoryBase FindAcceptingOnlineCargo(OnlineCargo onlineCargo, InventoryItem item)
    {
        if (onlineCargo.GetSpace(item.Item, item.Stats, 1) <= 0)
            return null;
        
        // Prefer the drillship storages first, if it is close.
        if (DorvoriaQuestContext.PlayerBinding.Facility is TrainWagons wagons 
            && wagons.WagonCount > 0
            && wagons[0].Wagon.TryGetComponentSafe(out InventoryBase wagonBase)){
            return wagonBase;
        }
        
        return onlineCargo.Inventories.ClosestTo(QuestBehaviour.Player.transform.position);
    }
    
    private static bool TryFindContainingOfflineCargo(OnlineCargo onlineCargo, Cargo cargo, 
        InventoryItem item, out InventoryBase closestChest)
    {
        ClosestHelper<InventoryBase> helper = new ClosestHelper<InventoryBase>(
            QuestBehaviour.Player.transform.position);
        
        foreach (InventoryBase inventory in cargo.Inventories)
        {
            if (onlineCargo.Inventories.Contains(inventory))
                continue;
            
            if (!inventory.Contains(item.Item, item.Stats, 1))
                continue;
            
            helper.Include(inventory);
        }
        
        closestChest = helper.Result;
        return closestChest != null;
    }
    #endregion
}
