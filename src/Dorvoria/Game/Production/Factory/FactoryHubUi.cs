/*
 * Drives the factory hub panel: each frame it looks up the hub component from the parent
 * FactoryUi's context, syncs the four mode toggles, and rebuilds one list entry per hub slot with
 * recipe, progress and counts. User actions (mode toggles, drag-and-drop reordering, adding,
 * changing and clearing recipes) go back to the same hub, and each one first looks the hub up
 * again and does nothing while there is no context. Slot amounts are scaled by
 * InputMultiplierHelper's multiplier before they are written, and a slot whose amount drops to
 * zero or below is deleted. CalculateCounts is also called by FactoryHubWorldUi, so both views
 * show the same numbers.
 */
using System.Runtime.CompilerServices;
using Rock;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public class FactoryHubUi : MonoBehaviour
{
    [SerializeField] ItemCollection<RecipeQueueItemUi.Data> m_items;
    [SerializeField, NotNull] Toggle m_queueModeToggle;
    [SerializeField, NotNull] Toggle m_thresholdModeToggle;
    [SerializeField, NotNull] Toggle m_proportionalModeToggle;
    [SerializeField, NotNull] Toggle m_infiniteModeToggle;

    FactoryUi m_ui;
    FactoryHubSync m_hub;

    void Awake()
    {
        m_ui = gameObject.GetComponentInParent<FactoryUi>();
        // Only the toggle that is switched on calls SetMode, so switching a toggle off never
        // changes the mode by itself.
        m_queueModeToggle.onValueChanged.AddListener((v) => { if (v) SetMode(FactoryHubMode.Queue); });
        m_thresholdModeToggle.onValueChanged.AddListener((v) => { if (v) SetMode(FactoryHubMode.Threshold); });
        m_proportionalModeToggle.onValueChanged.AddListener((v) => { if (v) SetMode(FactoryHubMode.Proportional); });
        m_infiniteModeToggle.onValueChanged.AddListener((v) => { if (v) SetMode(FactoryHubMode.Infinite); });
    }

    void Update()
    {
        // The hub is looked up again every frame, and nothing is rebuilt while the context is
        // missing or lacks the component.
        if (m_ui.Context != null && m_ui.Context.TryCacheComponent(ref m_hub))
        {
            UpdateMode();

            // The token is disposed at the end of this if block, after all entries below have been
            // added.
            using var token = m_items.Clear();

            for (int i = 0; i < m_hub.SlotCount; i++)
            {
                var slot = m_hub[i];
                
                if (slot.Recipe != null)
                {
                    var data = new RecipeQueueItemUi.Data();
                    data.SlotIndex = i;
                    data.Recipe = slot.Recipe;
                    // Progress appears only on a slot whose recipe is the one being produced, and
                    // only while the queue size is non-zero; otherwise it is null.
                    data.Progress = m_ui.ActiveRecipe == slot.Recipe && m_ui.QueueSize != 0 ? m_ui.ProductionProgress : null;
                    CalculateCounts(m_hub.Hub, slot, out data.LeftCount, out data.RightCount);
                    m_items.Add(data);
                }
                else
                {
                    // Empty slots still get a blank entry, so list positions line up with slot
                    // indices, which DropRecipe and ModifySlot rely on.
                    m_items.Add(new RecipeQueueItemUi.Data());
                }
            }
        }
    }
    
    public void DropRecipe(DropEventData data)
    {
        if (data.Item.TryGetComponent<RecipeQueueItemUi>(out var sourceUi) && sourceUi.SlotUi.Recipe != null)
        {
            int sourceIndex = sourceUi.SlotIndex;
            
            // A drop onto an occupied slot moves the recipe to that slot's index; any other target
            // moves it to the index equal to the production queue's count.
            if (data.TargetIndex < data.TargetContainer.childCount
                && data.TargetContainer.GetChild(data.TargetIndex).TryGetComponent<RecipeQueueItemUi>(out var targetUi)
                && targetUi.SlotUi.Recipe != null)
            {
                int targetIndex = targetUi.SlotIndex;
                MoveSlot(sourceIndex, targetIndex);
                return;
            }
            
            MoveSlot(sourceIndex, m_hub.Hub.ProductionQueue.Count);
        }
    }

    public static void CalculateCounts(FactoryHub hub, RecipeAmount slot, out int leftCount, out int rightCount)
    {
        rightCount = 0;
        
        // In the queue modes, leftCount is the total output still queued, for example 3 crafts of
        // a recipe that yields 2 gives 6, and rightCount stays 0.
        if (hub.Mode == FactoryHubMode.Queue || hub.Mode == FactoryHubMode.LoopedQueue)
        {
            leftCount = slot.Amount * slot.Recipe.Output.Amount;
        }
        else if (hub.Mode == FactoryHubMode.Infinite)
        {
            leftCount = 999;
        }
        else
        {
            // In every other mode, leftCount is the hub's current amount of the output item and
            // rightCount is the target, which is the slot amount times the output amount.
            leftCount = hub.GetAmount(slot.Recipe.Output.Item, int.MaxValue);
            rightCount = slot.Amount * slot.Recipe.Output.Amount;
        }
    }

    public void SetMode(FactoryHubMode mode)
    {
        if (m_ui.Context != null
            && m_ui.Context.TryCacheComponent(ref m_hub))
        {
            m_hub.Mode = mode;
        }
    }
    
    void UpdateMode()
    {
        // SetIsOnWithoutNotify keeps these updates from firing the Awake listeners and calling
        // SetMode again. In LoopedQueue mode all four toggles are off.
        m_queueModeToggle.SetIsOnWithoutNotify(m_hub.Mode == FactoryHubMode.Queue);
        m_thresholdModeToggle.SetIsOnWithoutNotify(m_hub.Mode == FactoryHubMode.Threshold);
        m_proportionalModeToggle.SetIsOnWithoutNotify(m_hub.Mode == FactoryHubMode.Proportional);
        m_infiniteModeToggle.SetIsOnWithoutNotify(m_hub.Mode == FactoryHubMode.Infinite);

        m_queueModeToggle.interactable = m_hub.AllowedModes.IsSet(FactoryHubMode.Queue);
        m_thresholdModeToggle.interactable = m_hub.AllowedModes.IsSet(FactoryHubMode.Threshold);
        m_proportionalModeToggle.interactable = m_hub.AllowedModes.IsSet(FactoryHubMode.Proportional);
        m_infiniteModeToggle.interactable = m_hub.AllowedModes.IsSet(FactoryHubMode.Infinite);
    }

    public void AddRecipe(Recipe recipe, int count)
    {
        if (m_ui.Context != null
            && m_ui.Context.TryCacheComponent(ref m_hub))
        {
            if (count > 0)
            {
                AddRecipeToQueue(m_hub, recipe, count);
            }
            else if (TryFindLastSlot(m_hub, recipe, out int index))
            {
                ModifySlot(m_hub, index, count);
            }
        }
    }

    void AddRecipeToQueue(FactoryHubSync hub, Recipe recipe, int count)
    {
        // Tries the first slot already holding the recipe, then the first empty slot, and
        // otherwise overwrites the last slot.
        if (TryFindSlot(hub, recipe, out int index))
        {
            ModifySlot(hub, index, count);
        }
        else if (TryFindSlot(hub, null, out index))
        {
            SetSlot(hub, recipe, count, index);
        }
        else
        {
            SetSlot(hub, recipe, count, hub.SlotCount - 1);
        }
    }
    
    bool TryFindSlot(FactoryHubSync hub, Recipe recipe, out int index)
    {
        for (index = 0; index < hub.SlotCount; index++)
        {
            if (hub[index].Recipe == recipe)
                return true;
        }
        
        index = -1;
        return false;
    }
    
    bool TryFindLastSlot(FactoryHubSync hub, Recipe recipe, out int index)
    {
        for (index = hub.SlotCount - 1; index >= 0; index--)
        {
            if (hub[index].Recipe == recipe)
                return true;
        }
        
        index = -1;
        return false;
    }

    public void MoveSlot(int sourceIndex, int targetIndex)
    {
        if (m_ui.Context != null
            && m_ui.Context.TryCacheComponent(ref m_hub))
        {
            m_hub.CmdMoveSlot(sourceIndex, targetIndex);
        }
    }

    public void ClearQueue()
    {
        if (m_ui.Context != null
            && m_ui.Context.TryCacheComponent(ref m_hub))
        {
            m_hub.CmdClearQueue();
        }
    }

    public void ModifySlot(int slotIndex, int addedAmount)
    {
        if (m_ui.Context != null
            && m_ui.Context.TryCacheComponent(ref m_hub))
        {
            ModifySlot(m_hub, slotIndex, addedAmount);
        }
    }
    
    static void SetSlot(FactoryHubSync hub, Recipe recipe, int count, int slotIndex)
    {
        count *= InputMultiplierHelper.GetMultiplier();
        hub[slotIndex] = new RecipeAmount
        {
            Recipe = recipe,
            Amount = count,
        };
    }
    
    /// <summary>
    /// An index at or past SlotCount, or an empty slot, is ignored.
    /// </summary>
    static void ModifySlot(FactoryHubSync hub, int slotIndex, int amount)
    {
        if (slotIndex < hub.SlotCount)
        {
            var slot = hub[slotIndex];
            
            if (slot.Recipe != null)
            {
                amount *= InputMultiplierHelper.GetMultiplier();
                slot.Amount += amount;
                    
                // With a multiplier of 1, removing 2 from an amount of 2 leaves 0, so the slot is
                // deleted instead of written back.
                if (slot.Amount > 0)
                {
                    hub[slotIndex] = slot;
                }
                else
                {
                    hub.CmdDeleteSlot(slotIndex);
                }
            }
        }
    }
}
