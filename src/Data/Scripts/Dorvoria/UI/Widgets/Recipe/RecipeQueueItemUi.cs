/*
 * A queued-recipe entry that shows its recipe, two counts and a progress slider, and changes its
 * queue slot on request. SetData stores the slot index that IncrementQueue later passes to
 * FactoryHubUi.ModifySlot.
 */
using JetBrains.Annotations;
using UnityEngine;

public class RecipeQueueItemUi : ItemElement<RecipeQueueItemUi.Data>
{
    public struct Data
    {
        public int SlotIndex;
        public Recipe Recipe;
        public int LeftCount;
        public int RightCount;
        public float? Progress;
    }
    
    [NotNull]
    [SerializeField] private ItemDisplayUi m_itemUi;
    [NotNull]
    [SerializeField] private RecipeSlotUi m_recipeUi;
    [NotNull]
    [SerializeField] private FactoryHubUi m_hubUi;
    private int m_slotIndex;

    public int SlotIndex => m_slotIndex;
    public RecipeSlotUi SlotUi => m_recipeUi;

    public override void SetData(in Data data)
    {
        m_slotIndex = data.SlotIndex;
        
        // LeftCount and RightCount become the inventory and target counts, so a positive
        // RightCount shows both numbers.
        m_itemUi.SetItem(data.Recipe != null ? data.Recipe.GetIcon() : null, data.LeftCount, data.RightCount, data.Progress);
        m_recipeUi.SetData(in data.Recipe);
    }

    [UsedImplicitly]
    public void IncrementQueue(int amount)
    {
        this.m_hubUi.ModifySlot(m_slotIndex, amount);
    }
}
