/*
 * Checks whether the player's group and cargo hold the required items. If not, and the player is
 * on the surface, it posts one find hint per item with that item's progress. Each hint comes from
 * the first Element listing the item, or the generic description when none does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TaskFindItems : TaskScriptList<InventoryItem>
{
    /// <summary>
    /// A static buffer shared by all instances. It is passed by ref so CalculateProgress may
    /// replace it, and entry i is read as the progress of items[i].
    /// </summary>
    static Progress[] m_tmpProgress = new Progress[4];
    
    [SerializeField, NotNull, Tooltip("Description used when specific description not found")] 
    TaskDescription m_findItemGeneric;
    
    [SerializeField, NotNull, Tooltip("Specific descriptions for items")]
    Element[] m_descriptions = EmptyArray<Element>.Value;

    protected override bool OnUpdateProgress(in List<InventoryItem> items)
    {
        if (!items.CalculateProgress(DorvoriaQuestContext.PlayerBinding.GroupAndCargo, ref m_tmpProgress))
        {
            //Validate & Take out
            if (!DorvoriaQuestContext.SceneBinding.Preconditions.UpdateProgress(Precondition.PlayerOnSurface))
                return false;

            for (int i = 0; i < items.Count; i++)
            {
                var inventoryItem = items[i];
                var desc = FindDescription(inventoryItem);
                
                Actions.Add(desc, inventoryItem.Item, progress: m_tmpProgress[i]);
            }

            return false;
        }
        
        //Found everything
        return true;
    }

    TaskDescription FindDescription(InventoryItem item)
    {
        // The first match wins, so when Elements share an item, their order decides which
        // description is used.
        foreach (var element in m_descriptions)
        {
            if (element.Items.Contains(item.Item))
                return element.Description;
        }

        return m_findItemGeneric;
    }
    
    [Serializable]
    public struct Element
    {
        [NotNull] public TaskDescription Description;
        [NotNull] public ItemDefinition[] Items;
    }
}
