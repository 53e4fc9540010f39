/*
 * Offers a task to craft the default pickaxe, the first listed entry, when the player's group
 * holds none of the listed pickaxes. It completes at once if the list is empty, if no instance of
 * the disabling quest can be found, if it is inactive while the disabling quest is complete, or
 * once the group holds any pickaxe.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorvoria.Unity.Assets;
using Dorvoria.Unity.Quests.Runtime;

public class E09_Pickaxe : EventQuest
{
    [SerializeField, NotNull]
    [Tooltip("All possible pickaxe tool item definitions, the first one must be the default pickaxe")]
    private ItemDefinition[] m_pickaxeItems = EmptyArray<ItemDefinition>.Value;
    
    [SerializeField, NotNull]
    [Tooltip("When this quest has been completed, the pickaxe event will not be offered anymore")]
    private Quest disablingQuest;
    
    [SerializeField, NotNull]
    private TaskProduce m_taskProducePickaxe;

    private List<InventoryItem> m_tmpItems = new List<InventoryItem>();
    private QuestRuntime m_disablingRuntime;

    public override QuestState UpdateProgress(bool isActive)
    {
        if (m_pickaxeItems.Length == 0)
            return QuestState.Completed;

        // Once the disabling quest's runtime has been found it is kept, and the lookup is skipped
        // on later updates.
        if (m_disablingRuntime == null &&
            !QuestBehaviour.Quest.Manager.TryGetInstance(disablingQuest, out m_disablingRuntime))
        {
            return QuestState.Completed;
        }
            
        // An event that is already active keeps running even after the disabling quest completes;
        // only an inactive one stops being offered.
        if (!isActive && m_disablingRuntime.IsCompleted)
            return QuestState.Completed;

        // The group inventory is checked, so a pickaxe held by any member of the group completes
        // the event.
        foreach (var item in m_pickaxeItems)
        {
            if (QuestPlayerBinding.Current.GroupInventory.Contains(item, 1))
                return QuestState.Completed;
        }
        
        using (m_tmpItems.Temporary())
        {
            // Only the first listed pickaxe is requested, with a count of 1.
            m_tmpItems.Add(new InventoryItem(m_pickaxeItems[0], 1));
            m_taskProducePickaxe.UpdateProgress(m_tmpItems);
        }

        return QuestState.Active;
    }
}
