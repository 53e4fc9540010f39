/*
 * Keeps a fixed-length array of recipe/amount slots and, on the server, decides which recipe the
 * parent Producer builds and how many batches it queues. Update either keeps a recipe already in
 * progress, resizing its batch count from the slots, or picks a new one through AssignRecipes or
 * AssignRecipesProportional depending on the mode. Produced-recipe events come back through
 * OnRecipeProduced, which consumes or rotates slots in Queue and LoopedQueue modes. Slot edits
 * bump m_slotsVersion so readers can spot changes, and the slots and mode are persisted through
 * Save and Load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class FactoryHub : MonoBehaviour, IPersistentBehaviour<DataFactoryHub>, IProductionQueue
{
    [NotNull]
    [SerializeField] private Producer m_factory = null;
    [NotNull]
    [SerializeField] private GameObjectEvents m_factoryEvents  = null;
    [EnumMask(typeof(FactoryHubMode))]
    [SerializeField] private uint m_allowedModes = 0xFFFFFFFF;
    [SerializeField] private FactoryHubMode m_mode = FactoryHubMode.Queue;
    [Tooltip("When enabled hub can skip items which cannot be produced right now")]
    [SerializeField] private bool m_allowSkipping = true;
    [SerializeField] private int m_slotCount = 6;
    [SerializeField] private RecipeAmount[] m_recipes  = EmptyArray<RecipeAmount>.Value;
    /// <summary>
    /// Scratch buffers for proportional mode: parallel arrays of fill ratio and slot index, sorted
    /// together and grown lazily to m_slotCount.
    /// </summary>
    private float[] m_progress = EmptyArray<float>.Value;
    private int[] m_indices = EmptyArray<int>.Value;

    private TrainProduction m_production;

    public Producer Producer => m_factory;

    public FactoryHubMode Mode
    {
        get => m_mode;
        set
        {
            // mode can be allowed by the factory just partially, so not all modes can be used
            if (AllowedModes.IsSet(value))
                m_mode = value;
        }
    }

    public EnumMask<FactoryHubMode> AllowedModes => new EnumMask<FactoryHubMode>(m_allowedModes);

    public int SlotCount => m_slotCount;

    private int m_slotsVersion;

    /// <summary>
    /// Simple int value, that represents version of the Slot. Every time a slot changes, value is +1.
    /// Used for checking purpose.
    /// </summary>
    public int SlotsVersion => m_slotsVersion;

    public ArrayReader<RecipeAmount> ProductionQueue => m_recipes;

    public bool IsEmpty
    {
        get
        {
            foreach (RecipeAmount slot in m_recipes)
            {
                // A negative Amount also counts as non-empty here.
                if (slot.Recipe != null && slot.Amount != 0)
                    return false;
            }

            return true;
        }
    }

    int IProductionQueue.QueueSize => m_slotCount;

    public RecipeAmount this[int slotIndex]
    {
        get
        {
            return m_recipes[slotIndex];
        }
        set
        {
            // A ref to the struct element, so the assignment writes into the array; the version
            // only changes when recipe or amount actually differ.
            ref var existingValue = ref m_recipes[slotIndex];
            if (existingValue.Amount != value.Amount || existingValue.Recipe != value.Recipe)
            {
                existingValue = value;
                m_slotsVersion++;
            }
        }
    }

    private EventSubscriber<RecipeProducedEvent> m_recipeProduced;

    private void Awake()
    {
        // Necessary if queue size is changed
        Array.Resize(ref m_recipes, m_slotCount);

        m_recipeProduced.Init(m_factoryEvents, OnRecipeProduced);
        m_recipeProduced.Subscribe();

        m_production = GetComponentInParent<TrainProduction>();
        // Optional: a hub without a TrainProduction parent still works, it is just not registered;
        // OnDestroy undoes this.
        if (m_production != null)
        {
            m_production.RegisterQueue(this);
        }
    }

    private void OnDestroy()
    {
        if (m_production != null)
        {
            m_production.UnregisterQueue(this);
        }

        m_recipeProduced.Unsubscribe();
    }

    private void OnValidate()
    {
        if (m_recipes.Length != m_slotCount)
        {
            Array.Resize(ref m_recipes, m_slotCount);
        }
    }

    private void Update()
    {
        if (NetworkServer.active)
        {
            // A recipe with progress above 0.001 is treated as mid-batch and is not swapped out
            // while some slot still wants it.
            if (m_factory.ActiveRecipe != null && m_factory.QueueSize != 0 && m_factory.Progress > 0.001f)
            {
                if (IsWanted(m_factory.ActiveRecipe, out int missingItemAmount))
                {
                    // Example: 7 items missing and the recipe outputs 3 per batch gives ceil(7/3)
                    // = 3 batches; Max keeps at least one queued.
                    m_factory.QueueSize = Mathf.Max(1, missingItemAmount.DivByCeil(m_factory.ActiveRecipe.Output.Amount));
                }
                else
                {
                    // No slot wants the running recipe any more, so production is cancelled and
                    // the next frame assigns a new one.
                    m_factory.ActiveRecipe = null;
                    m_factory.QueueSize = 0;
                }
            }
            else
            {
                if (m_mode == FactoryHubMode.Proportional)
                    AssignRecipesProportional();
                else
                    AssignRecipes();
            }
        }
    }

    public void ClearQueue()
    {
        // Only slots and the active recipe are cleared; QueueSize is left for the next assignment
        // to overwrite.
        Array.Clear(m_recipes, 0, m_recipes.Length);
        m_factory.ActiveRecipe = null;
        m_slotsVersion++;
    }

    private void AssignRecipesProportional()
    {
        // We dont know if all recipes will be handeled
        if (m_progress.Length != m_slotCount)
        {
            Array.Resize(ref m_progress, m_slotCount);
            Array.Resize(ref m_indices, m_slotCount);
        }

        // we need to get index in slots, when sorting
        int newArrayLen = 0;
        // Collects only slots still below target. Example: output 2 per batch and Amount 4 want 8
        // items; with 2 in stock the ratio is 0.25.
        for (int i = 0; i < m_recipes.Length; i++)
        {
            RecipeAmount slot = m_recipes[i];
            if (slot.Recipe != null && slot.Amount > 0)
            {
                //stored amount / amount I want
                int wantAmount = slot.Recipe.Output.Amount * slot.Amount;
                int amount = GetAmount(slot.Recipe.Output.Item, wantAmount); // I have 3/8
                if (amount < wantAmount)
                {
                    m_progress[newArrayLen] = (float)amount / (float)wantAmount;
                    m_indices[newArrayLen] = i;
                    newArrayLen++;
                }
            }
        }

        if (newArrayLen == 0)
            return;

        // Sorts ratios ascending and carries the slot indices along, so the least complete slot
        // comes first.
        Array.Sort(m_progress, m_indices, 0, newArrayLen);

        for (int i = 0; i < newArrayLen; i++)
        {
            int sortedI = m_indices[i];
            RecipeAmount slot = m_recipes[sortedI];
            float progress = m_progress[i];

            // Continuing the example, round(4 * (1 - 0.25)) = 3, passed on as the missing count.
            int byProgress = Mathf.RoundToInt(slot.Amount * (1 - progress));

            // With skipping allowed, only a producible recipe with inputs is taken; with skipping
            // disabled the least complete slot is assigned at once.
            if (TryAssignRecipe(slot, byProgress, !m_allowSkipping))
                return;
        }

        // Reached only when skipping is allowed and no slot could be assigned: the least complete
        // slot is forced anyway.
        int mostLackingIndex = m_indices[0];
        RecipeAmount mostLacking = m_recipes[mostLackingIndex];
        float lackingProg = m_progress[0];

        int mostLackingByProgress = Mathf.RoundToInt(mostLacking.Amount * (1 - lackingProg));

        TryAssignRecipe(mostLacking, mostLackingByProgress, true);
    }

    /// <summary>
    /// Gets amount of Item in Queue Slot (Producer + Inventories)
    /// </summary>
    public int GetAmount(ItemDefinition item, int maxAmount)
    {
        // Stock loaded into the producer counts first; the push inventory is asked only for the
        // remaining shortfall up to maxAmount.
        int amount = m_factory.GetLoadedAmount(item, PropertySetReader.EmptySet);
        if (amount < maxAmount)
        {
            InventoryBase _inv = m_factory.GetPushInventory();
            amount += _inv.GetAmount(item, maxAmount - amount);
        }

        return amount;
    }

    private void AssignRecipes()
    {
        RecipeAmount lastSkipped = default;
        int lastSkippedMissingItemCount = 0;
        // When true, slots whose recipe cannot run now are skipped; when false, the first
        // incomplete slot is assigned unchecked.
        bool force = m_allowSkipping || m_mode == FactoryHubMode.Infinite;
        foreach (RecipeAmount slot in m_recipes)
        {
            if (!IsCompleted(slot, out var missingItemCount))
            {
                if (TryAssignRecipe(slot, missingItemCount, !force))
                {
                    return;
                }

                // remember only the first skipped recipe
                if (lastSkipped.Recipe == null)
                {
                    lastSkipped = slot;
                    lastSkippedMissingItemCount = missingItemCount;
                }
            }
        }

        // If something was skipped, the first skipped slot is forced so the producer is not idle;
        // with nothing incomplete the producer is cleared.
        if (lastSkipped.Recipe != null)
        {
            TryAssignRecipe(lastSkipped, lastSkippedMissingItemCount, true);
        }
        else
        {
            m_factory.ActiveRecipe = null;
        }
    }

    private bool TryAssignRecipe(RecipeAmount slot, int missingItemCount, bool force)
    {
        // && binds tighter than ||, so this reads force OR (producible AND has inputs).
        if (force
            || m_factory.IsProducible(slot.Recipe)
            && m_factory.HasInputs(slot.Recipe))
        {
            m_factory.ActiveRecipe = slot.Recipe;
            // missingItemCount is in items and is converted to batches by rounding up the division
            // by the recipe's output amount.
            m_factory.QueueSize = Mathf.Max(1, missingItemCount.DivByCeil(slot.Recipe.Output.Amount));
            return true;
        }
        return false;
    }

    private bool IsWanted(Recipe recipe, out int missingItemAmount)
    {
        foreach (RecipeAmount slot in m_recipes)
        {
            // Only the first incomplete slot with this recipe decides the missing amount.
            if (slot.Recipe == recipe && !IsCompleted(slot, out missingItemAmount))
            {
                return true;
            }
        }

        missingItemAmount = 0;
        return false;
    }

    private bool IsCompleted(RecipeAmount slot, out int missingItemAmount)
    {
        if (slot.Amount == 0 || slot.Recipe == null)
        {
            missingItemAmount = 0;
            return true;
        }

        // In these modes stock is ignored: a slot with a recipe and nonzero Amount is never
        // complete and always wants its full item count.
        if (m_mode == FactoryHubMode.Queue || m_mode == FactoryHubMode.LoopedQueue || m_mode == FactoryHubMode.Infinite)
        {
            missingItemAmount = slot.Amount * slot.Recipe.Output.Amount;
            return false;
        }

        int totalAmount = slot.Amount * slot.Recipe.Output.Amount;
        // Other modes compare against stock. Example: Amount 3 of a 2-item recipe wants 6; with 4
        // in stock, 2 are missing.
        missingItemAmount = Math.Max(0, totalAmount - GetAmount(slot.Recipe.Output.Item, totalAmount));
        return missingItemAmount <= 0;
    }

    private void OnRecipeProduced(RecipeProducedEvent eventArgs)
    {
        // Decrements each matching slot until one drops to zero, deletes it and stops; the version
        // bumps even when nothing matched.
        if (m_mode == FactoryHubMode.Queue)
        {
            for (int i = 0; i < m_recipes.Length; i++)
            {
                if (m_recipes[i].Recipe == eventArgs.Recipe && --m_recipes[i].Amount <= 0)
                {
                    DeleteSlot(i);
                    break;
                }
            }
            m_slotsVersion++;
        }
        else if (m_mode == FactoryHubMode.LoopedQueue)
        {
            // Moves one unit of the produced recipe from its first slot to the back of the queue
            // so the queue cycles.
            for (int i = 0; i < m_recipes.Length; i++)
            {
                if (m_recipes[i].Recipe == eventArgs.Recipe)
                {
                    if (--m_recipes[i].Amount <= 0)
                        DeleteSlot(i);
                    if (!AppendSlot(new RecipeAmount { Recipe = eventArgs.Recipe, Amount = 1 }))
                        m_recipes[i].Amount++;
                    return;
                }
            }
        }
    }

    private bool AppendSlot(RecipeAmount element)
    {
        int emptySlotIndex = m_recipes.Length - 1;
        // Walks back over trailing empty slots; emptySlotIndex ends on the last occupied slot, or
        // -1.
        for (; emptySlotIndex >= 0 && m_recipes[emptySlotIndex].Recipe == null; emptySlotIndex--) ;

        if (emptySlotIndex < 0) // queue is empty
        {
            m_recipes[0] = element;
            m_slotsVersion++;
            return true;
        }
        else if (m_recipes[emptySlotIndex].Recipe == element.Recipe) // same recipe, only increase amount
        {
            m_recipes[emptySlotIndex].Amount += element.Amount;
            m_slotsVersion++;
            return true;
        }
        else if (emptySlotIndex < m_recipes.Length - 1) // there is an empty slot at the end
        {
            m_recipes[emptySlotIndex + 1] = element;
            m_slotsVersion++;
            return true;
        }

        return false;
    }

    public void InsertSlot(int index, RecipeAmount element)
    {
        // An existing slot with this recipe absorbs the amount, so a recipe holds one slot when
        // added this way.
        if (TryGetIndex(element.Recipe, out int existingIndex))
        { // recipe already exist, simply insert amount
            m_recipes[existingIndex].Amount += element.Amount;
        }
        // Check if there is an empty slot behind the target slot to overwrite
        else if (TryGetIndex(null, out int emptyIndex) && emptyIndex <= index)
        {
            m_recipes[emptyIndex] = element;
        }
        else if (index < m_recipes.Length - 1)
        {
            // Shifts later slots right by one; the last slot falls off the end. Array.Copy handles
            // the overlapping ranges correctly.
            Array.Copy(m_recipes, index, m_recipes, index + 1, m_recipes.Length - index - 1);
            m_recipes[index] = element;
        }
        else
        {
            // At the last index the occupant is simply overwritten.
            m_recipes[index] = element;
        }
        m_slotsVersion++;
    }

    public void DeleteSlot(int index)
    {
        if (index < m_recipes.Length - 1)
        {
            // Shifts later slots left over the deleted one; the freed last slot is then reset to
            // default.
            Array.Copy(m_recipes, index + 1, m_recipes, index, m_recipes.Length - index - 1);
        }

        m_recipes[m_recipes.Length - 1] = default;
        m_slotsVersion++;
    }

    /// <summary>
    /// Passing null finds the first empty slot.
    /// </summary>
    public bool TryGetIndex(Recipe recipe, out int index)
    {
        for (int i = 0; i < m_recipes.Length; i++)
        {
            if (m_recipes[i].Recipe == recipe)
            {
                index = i;
                return true;
            }
        }

        index = -1;
        return false;
    }

    void IPersistentBehaviourBase<DataFactoryHub>.Save(DataFactoryHub data)
    {
        data.Mode = m_mode;
        data.Recipes = m_recipes.CloneArray();
    }

    void IPersistentBehaviour<DataFactoryHub>.Load(DataFactoryHub data)
    {
        m_mode = data.Mode;
        // The array is rebuilt at the current m_slotCount, so saved data longer than that is cut
        // off and shorter data leaves empty slots.
        m_recipes = new RecipeAmount[m_slotCount];
        Array.Copy(data.Recipes, 0, m_recipes, 0, Math.Min(data.Recipes.Length, m_recipes.Length));
        m_slotsVersion++;
    }
}
