using System;
using System.Collections.Generic;
using Rock;
using Rock.Collections;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;
using Dorvoria.Loadout;
using Dorvoria.Vehicle;
using Dorvoria.World.Deposits;

/// <summary>
/// Task for obtaining ores/resources needed for the quest
/// </summary>
public class TaskMine : TaskScriptList<InventoryItem>, IQuestSkipCondition
{
    /// <summary>
    /// Progress text and progress information, if the iron or minable objects need to be mined
    /// </summary>
    [NotNull, SerializeField]
    private TaskDescription m_mineAction = null;

    /// <summary>
    /// Progress text and Progress full (100%) information, if item asked for has been mined
    /// </summary>
    [NotNull, SerializeField]
    private TaskDescription m_itemsFound = null;

    /// <summary>
    /// Progress text and information, when traveling is needed to other cell nodes to mine for the item
    /// </summary>
    [NotNull, SerializeField]
    private TaskDescription m_travelNeeded = null;

    /// <summary>
    /// Progress text and information, when traveling to cell node is needed, but all of them are blocked
    /// </summary>
    [NotNull, SerializeField]
    private TaskDescription m_cellNodesBlocked = null;

    /// <summary>
    /// Progress text and information, when nodes or physical objects are not mineable,
    /// but next eruption will be moving/creating them
    /// </summary>
    [NotNull, SerializeField]
    private TaskDescription m_waitForEruptionToMineAction = null;

    /// <summary>
    /// Progress text and information, when nodes or physical objects are not mineable,
    /// but upgrading the drillship a cell node can be made available
    /// </summary>
    [NotNull, SerializeField]
    private TaskDescription m_upgradeDrillshipToMineAction = null;

    /// <summary>
    /// Progress text and information, when a suited pickaxe needs to be obtained by crafting or refining
    /// </summary>
    [NotNull, SerializeField]
    private TaskDescription m_obtainPickaxeAction = null;

    /// <summary>
    /// Progress text and information, when around the island there were no deposits found or the
    /// player is not heading for a drillship and there are no ores accessible on the surface
    /// </summary>
    [SerializeField, NotNull]
    private TaskDescription m_noDepositsOrDrillshipAction = null;

    /// <summary>
    /// Equips minable items, which need the pickaxe to be in hands
    /// </summary>
    [SerializeField, Tooltip("Optional equip task")] 
    private TaskEquip m_taskEquip = null;

    /// <summary>
    /// Items which are directly minable without a pickaxe
    /// </summary>
    [SerializeField, Tooltip("Items minable using bare hands instead of with a pickaxe")]
    private ItemDefinition[] m_directlyMinableItems = EmptyArray<ItemDefinition>.Value;

    /// <summary>
    /// The pickaxe item used to mine the items sought
    /// </summary>
    [SerializeField, NotNull, 
     Tooltip("All possible pickaxe tool item definitions, the first one must be the default pickaxe")]
    private ItemDefinition[] m_pickaxeItems = EmptyArray<ItemDefinition>.Value;

    /// <summary>
    /// Travel task to navigate the player to landing sites unreachable on foot
    /// </summary>
    [SerializeField, NotNull, Tooltip("Travel task to navigate the player to landing " +
                                      "sites unreachable on foot")]
    private TaskTravelToCellNode m_taskTravelToNode = null;

    // Temps
    static Progress[] m_tmpProgress = new Progress[4];
    
    // temp reused array with cell nodes to sort
    private static ArrayList<CellNode> m_tmpSortedNodes = new ArrayList<CellNode>(16);
    
    // Node sorter reused for performance.
    private static CellNodeComparer m_nodeComparer = new CellNodeComparer();

    static bool m_tmpPickaxeEquipAttempted = false;
    static bool m_tmpPickaxeEquipped = false;

    #region IQuestSkipCondition

    /// <summary>
    /// Function to determine, if the script is to be skipped
    /// </summary>
    /// <returns>True, if the task is finished already</returns>
    bool IQuestSkipCondition.SkipCondition()
    {
        return GetRootArguments().CalculateProgress(DorvoriaQuestContext.PlayerBinding.GroupAndCargo, ref m_tmpProgress);
    }

    #endregion
    
    #region TaskScript<InventoryItem>, ITaskScript

    /// <summary>
    /// Updates task progress
    /// </summary>
    /// <param name="items">List whose content determines the mineable objects</param>
    /// <returns>True, if the task is completed</returns>
    protected override bool OnUpdateProgress(in List<InventoryItem> items)
    {
        if (!items.CalculateProgress(DorvoriaQuestContext.PlayerBinding.GroupAndCargo, ref m_tmpProgress))
        {
            m_tmpPickaxeEquipAttempted = false;
            m_tmpPickaxeEquipped = false;

            AddItemActions(items, out var travelNode, out var travelDeposit);
            
            if (travelNode != null)
            {
                if (travelDeposit != null)
                    m_taskTravelToNode.UpdateProgress(travelNode, travelDeposit.transform.position);
                else
                    m_taskTravelToNode.UpdateProgress(travelNode);
            }

            return false;
        }
        return true;
    }

    #endregion

    private void AddItemActions(List<InventoryItem> items, out CellNode travelNode, 
        out DepositLocationSurface travelDeposit)
    {
        TrainWagons drillship = QuestPlayerBinding.Current.Drillship;
        var oreDepositsAvailable = false;
        travelNode = null;
        travelDeposit = null;
        for (int index = 0; index < items.Count; index++)
        {
            ItemDefinition item = items[index].Item;
            DepositLocationSurface deposit = null;
            
            // blockedNodesFound only used for task description, when nodes found, but all blocked
            var blockedNodesFound = false;
            var eruptionNeeded = false;
            if (m_tmpProgress[index].IsCompleted)
                Actions.Add(m_itemsFound, item, m_tmpProgress[index]);
            else if (TryGetClosestLocalDeposit(item, out deposit, ref eruptionNeeded))
            {
                AddMineAction(item, deposit, m_tmpProgress[index]);
                oreDepositsAvailable = true;
                    
                // if deposit is found which should be handled first, 
                // others should reset to null again
                travelNode = null;
                travelDeposit = null;
            }
            else if (drillship != null && TryGetClosestCellNode(item, out var cellNode, 
                out var cache, ref blockedNodesFound, ref eruptionNeeded))
            {
                Actions.Add(m_travelNeeded, item, m_tmpProgress[index]);
                if ((travelNode == null) && oreDepositsAvailable == false)
                {
                    travelNode = cellNode;
                    travelDeposit = FindClosestDeposit(cache, item);
                }
            }
            else if (drillship != null)
            {
                // Case item should be visited by traveling, but all nodes blocked
                if (blockedNodesFound)
                    Actions.Add(m_cellNodesBlocked, item, m_tmpProgress[index]);
                else if (eruptionNeeded)
                    Actions.Add(m_waitForEruptionToMineAction, item, m_tmpProgress[index]);
                // Node where deposit is positioned is blocked, but drillship upgrade could unlock the node
                else
                    Actions.Add(m_upgradeDrillshipToMineAction, item, m_tmpProgress[index]);
            }
            else
            {
                Actions.Add(m_noDepositsOrDrillshipAction, item, m_tmpProgress[index]);
            }
        }
    }

    private void AddMineAction(ItemDefinition item, DepositLocationSurface deposit, Progress progress)
    {
        NetworkIdentity netIdentity = deposit != null ? deposit.netIdentity : null;

        if (!IsDirectlyMinable(item))
        {
            // Ensure pickaxe is obtained only once per update
            if (m_tmpPickaxeEquipAttempted == false)
            {
                m_tmpPickaxeEquipAttempted = true;
                m_tmpPickaxeEquipped = AddEquipPickaxeAction();
            }

            // ignore deposit if pickaxe cannot be obtained
            if (m_tmpPickaxeEquipped == false)
                return;
        }

        Actions.Add(m_mineAction, item, progress, progress.IsCompleted ? null : netIdentity);
    }

    private bool AddEquipPickaxeAction()
    {
        if (!ObtainPickaxe())
            return false;
        
        if (m_taskEquip != null)
        {
            if (!m_taskEquip.UpdateProgress(true))
                return false;
        }

        return true;
    }

    private bool TryGetClosestCellNode(ItemDefinition item, out CellNode cellNode,
        out LandingSiteDepositCache foundCache,
        ref bool blockedNodesFound, ref bool oreDepositsAvailable)
    {
        cellNode = null;
        foundCache = null;

        Train train = QuestPlayerBinding.Current.Train;
        if (train == null)
            return false;

        using (m_tmpSortedNodes.Temporary())
        {
            m_tmpSortedNodes.AddRange(QuestBehaviour.Quest.Quest.GetReachableNodes().GetEnumerator());
            m_nodeComparer.SetReferencePosition(train.TravelPosition, train.TravelLevel);
            m_tmpSortedNodes.Sort(m_nodeComparer);

            foreach (CellNode node in m_tmpSortedNodes)
            {
                if (CheckCellNodeForOre(node, item, out foundCache, ref oreDepositsAvailable))
                {
                    if (HasEmptyLandingSite(node))
                    {
                        cellNode = node;
                        return true;
                    }
                    blockedNodesFound = true;
                }
            }
        }

        return false;
    }

    private bool HasEmptyLandingSite(CellNode cellNode)
    {
        foreach (var landingSite in cellNode.LandingSites)
        {
            if (landingSite.Train == null)
                return true;
        }

        return false;
    }

    private bool CheckCellNodeForOre(CellNode cellNode, ItemDefinition item, 
        out  LandingSiteDepositCache foundCache, ref bool oreDepositsAvailable)
    {
        foreach (var landingSite in cellNode.LandingSites)
        {
            if (!landingSite.TryGetComponent<LandingSiteDepositCache>(out var cache))
                continue;

            if (!cache.TryGetOreIndex(item, out int index))
                continue;

            if (cache.GetGroup(index).Length > 0)
            {
                // There are ores on that cell node, but placement has substantial delay
                oreDepositsAvailable = true;
                if (cache.Yields[index] > 0)
                {
                    // yield is not mined on that landing site - node
                    foundCache = cache;
                    return true;
                }
            }
        }

        foundCache = null;
        return false;
    }

    private DepositLocationSurface FindClosestDeposit(
        LandingSiteDepositCache depositCache, ItemDefinition itemOre)
    {
        if (!depositCache.TryGetOreIndex(itemOre, out int index))
            return null;
        
        ClosestHelper<DepositLocationSurface> closestHelper = 
            new ClosestHelper<DepositLocationSurface>(
                depositCache.Site.transform.position);
        var deposits = depositCache.GetGroup(index);
        for (int oreIndex = 0; oreIndex < deposits.Length; oreIndex++)
        {
            var deposit = deposits[oreIndex];
            if (deposit.Yield <= 0) continue;
            closestHelper.Include(deposit);
        }
        
        return closestHelper.Result;
    }

    private bool TryGetClosestLocalDeposit(ItemDefinition item, out DepositLocationSurface deposit, 
        ref bool oreDepositsAvailable)
    {
        deposit = null;
        DepositHelper helper = new DepositHelper(item, QuestBehaviour.Player.transform.position, float.MaxValue);

        if (QuestPlayerBinding.Current.Drillship == null)
        {
            // If no drillship is playable by the player, try to find 
            // the deposit on the island in the base level
            helper.Include(QuestBehaviour.Quest.Quest.GetReachableDeposits());
        }
        else if (QuestPlayerBinding.Current.CurrentLandingSite != null)
        {
            // Search for deposits close to train
            LandingSite landingSite = QuestPlayerBinding.Current.CurrentLandingSite;
            AddLandingSiteDeposits(ref helper, landingSite, item);

            if (helper.ClosestDeposit == null)
            {
                foreach (var node in landingSite.Node.LandingSites)
                {
                    if (node == landingSite)
                        continue;

                    AddLandingSiteDeposits(ref helper, node, item);
                }
            }
        }
        else return false;
        
        if (helper.DepositsAvailable)
            oreDepositsAvailable = true;
        
        deposit = helper.ClosestDeposit;
        return deposit != null;
    }

    private void AddLandingSiteDeposits(ref DepositHelper helper, LandingSite landingSite, ItemDefinition item)
    {
        if (!landingSite.TryGetComponent<LandingSiteDepositCache>(out var cache))
            return;

        if (!cache.TryGetOreIndex(item, out int index))
            return;

        ReadOnlySpan<DepositLocationSurface> deposits = cache.GetGroup(index);
        foreach (DepositLocationSurface deposit in deposits)
            helper.Include(deposit);
    }
    
    private bool IsDirectlyMinable(ItemDefinition item)
    {
        return m_directlyMinableItems.Contains(item);
    }

    private bool ObtainPickaxe()
    {
        foreach (ItemDefinition pickaxeItem in m_pickaxeItems)
        {
            if (DorvoriaQuestContext.PlayerBinding.Inventory.Contains(pickaxeItem))
                return true;
        }
        
        Actions.Add(m_obtainPickaxeAction, Progress.False);
        return false;
    }
}
