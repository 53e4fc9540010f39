/*
 * Runs a producer whose crafts consume input sets taken from the first active user's inventory.
 * SyncInputs pulls or returns whole input sets so that the loaded count tracks the active recipe
 * and queue, and each finished craft uses one loaded set. Output goes either to a train upgrade
 * (auto-install), to the user's inventory in manual mode, or to the internal stack otherwise. The
 * loaded recipe and count are saved, are dropped on death, and are handed back to the player
 * before removal.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class Worktable : Producer, IPersistentBehaviour<DataWorkbench>, IRemoveCondition {
    [SerializeField][NotNull]
    private ProducerTexts m_texts = null;

    [SerializeField][NotNull]
    private ActiveUsers m_activeUsers = null;


    [SerializeField]
    [Tooltip("Worktable requires active user to run")]
    private bool m_manual = false;

    [SerializeField]
    [Tooltip("Automatically installs upgrade when produced")]
    private bool m_autoInstall = false;


    /// <summary>
    /// Recipe whose inputs are currently held; m_loadedInputAmount counts whole input sets held for
    /// it, one per pending craft.
    /// </summary>
    private Recipe m_loadedInputs = null;
    private int m_loadedInputAmount = 0;


    private TrainUpgrades m_upgrades;
    private TrainProduction m_production;


    [Display]
    public Recipe LoadedInputs => m_loadedInputs;

    public override int LoadedInputAmount => m_loadedInputAmount;


    protected override ProducerTexts Texts => m_texts;

    public override bool UsesInternalStorage => !m_manual;


    protected override void Awake() {
        base.Awake();

        // Both are looked up on parents and may be null; every later use checks for that.
        m_upgrades = GetComponentInParent<TrainUpgrades>();
        m_production = GetComponentInParent<TrainProduction>();

        if (m_production != null)
            m_production.RegisterProducer(this);
    }

    private void OnDestroy() {
        if (m_production != null)
            m_production.UnregisterProducer(this);
    }

    protected override bool PreProcess() {
        // Automatic mode resyncs whenever the queue length and the loaded set count drift apart,
        // for example after the queue was edited.
        if (!m_manual && QueueSize != m_loadedInputAmount)
            TrySyncInputs();

        // Manual requires at least 1 active user
        if (m_manual && m_activeUsers.Users.Count <= 0)
            return false;

        return base.PreProcess();
    }


    public override void SetViewData(
        Recipe activeRecipe,
        int storedItemAmount,
        int loadedInputAmount,
        int queueSize,
        bool isRunning,
        ProducerState state,
        float progress,
        float progressPerSecond
    ) {
        base.SetViewData(
            activeRecipe,
            storedItemAmount,
            loadedInputAmount,
            queueSize,
            isRunning,
            state,
            progress,
            progressPerSecond
        );
        // Keeps the passed loaded count, so LoadedInputAmount reports the value given here rather
        // than a locally synced one.
        m_loadedInputAmount = loadedInputAmount;
    }

    protected override ProducerState GetState() {
        if (ActiveRecipe == null) {
            return ProducerState.Default;
        }

        // The checks run in order: no queue, or a craft partly done, always reads as Default
        // before any fault state is looked at.
        if (QueueSize == 0 || Progress > 0.0f && Progress < 1.0f) {
            return ProducerState.Default;
        }

        if (QueueSize != 0 && Progress == 0.0f && InputsMissing) {
            return ProducerState.InputMissing;
        }

        // A finished craft in manual mode with no user inventory to push to is reported separately
        // from a full output.
        if (Progress == 1.0f && m_manual && GetPushInventory() == null) {
            return ProducerState.OutputInventoryUnavailable;
        }

        if (Progress == 1.0f) {
            return ProducerState.OutputFull;
        }

        return ProducerState.Default;
    }


    /// <summary>
    /// Without a TrainUpgrades parent the last check passes, but ValidateUpgrade still fails any
    /// recipe that lists required upgrades.
    /// </summary>
    public override bool IsVisible(Recipe recipe) {
        return base.IsVisible(recipe)
            && ValidateUpgrade(recipe)
            && (m_upgrades == null || m_upgrades.IsVisible(recipe.Output.Item));
    }

    public bool ValidateUpgrade(Recipe recipe) {
        // A null RequiredUpgrades list counts as empty; every listed upgrade must already be on
        // the train.
        foreach (var upgrade in recipe.RequiredUpgrades ?? EmptyArray<ItemDefinition>.Value) {
            if (m_upgrades == null || !m_upgrades.Upgrades.Contains(upgrade))
                return false;
        }

        if (RecipeMemory.Instance != null && !RecipeMemory.Instance.IsAvailable(recipe)) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only the first active user counts; both pull and push inventories resolve through here, so
    /// with no user the worktable has no inventory.
    /// </summary>
    public bool TryGetUserInventory(out Inventory inventory) {
        inventory = null;
        if (m_activeUsers.Users.Count > 0 &&
            m_activeUsers.Users[0].TryGetValue(out var user) &&
            user.TryGetComponentSafe<Inventory>(out inventory)
        ) {
            return true;
        }

        return false;
    }

    public override InventoryBase GetPullInventory() {
        if (!TryGetUserInventory(out var inventory))
            return null;

        return inventory;
    }

    public override InventoryBase GetPushInventory() {
        if (!TryGetUserInventory(out var inventory))
            return null;

        return inventory;
    }

    /// <summary>
    /// Output is stored here, not in TryPushOutput, and a successful store uses up one loaded input
    /// set.
    /// </summary>
    protected override bool TryCreateOutput() {
        if (TryStore(ActiveRecipe.Output)) {
            OnRecipeProduced(ActiveRecipe);

            m_loadedInputAmount--;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Auto-install takes priority but only for a single item that is not excluded, on a
    /// player-owned crew, and not already installed; otherwise it falls back to normal storage.
    /// </summary>
    private bool TryStore(InventoryItem item) {
        // Attempt auto-install
        if (m_autoInstall && item.Amount == 1
            && !item.Item.Stats.Contains(RuntimeAssetCache<CommonStats>.Instance.AutoInstallExclude)
            && m_upgrades != null && m_upgrades.Crew != null && m_upgrades.Crew.IsPlayerOwned
            && !m_upgrades.IsInstalled(ActiveRecipe.Output.Item)
            && m_upgrades.Add(gameObject, ActiveRecipe.Output.Item, ActiveRecipe.Output.Stats, item.Amount) > 0
        ) {
            return true;
        }

        if (m_manual) {
            if (TryGetUserInventory(out var inventory) && inventory.AddBatch(ActiveRecipe.Output)) {
                return true;
            }
        }
        else {
            // Example: 8 stored plus an output of 3 gives 11, which fails against a MaxStack of 10
            // and leaves the craft unstored.
            int stackAfter = StoredItemCount + ActiveRecipe.Output.Amount;
            if (stackAfter <= ActiveRecipe.Output.Item.MaxStack) {
                StoredItemCount = stackAfter;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Module-producing recipes bump the train's stat in automatic mode, otherwise the first active
    /// user's stat.
    /// </summary>
    private void OnRecipeProduced(Recipe recipe) {
        if (recipe.Output.Item.GetModules().Any()) {
            if (!m_manual && m_upgrades != null) {
                RuntimeAssetCache<CommonStats>.Instance
                    .ModulesProduced.IncrementTrainStat(m_upgrades.gameObject, recipe.Output.Amount);
            }
            else if (m_activeUsers.Users.Count > 0 &&
                m_activeUsers.Users[0].TryGetValue(out var user)
            ) {
                RuntimeAssetCache<CommonStats>.Instance
                    .ModulesProduced.Increment(user.gameObject, recipe.Output.Amount);
            }
        }
    }

    public override void PlaceItems(GameObject user) {
        if (user.TryGetComponent(out Inventory inventory))
            SyncInputs(inventory);
    }

    protected override void TryPushOutput() {
        // Call TryStore instead in TryCreateOutput
    }


    public override bool HasInputs(Recipe recipe) {
        if (!TryGetUserInventory(out var inventory))
            return false;

        foreach (var input in recipe.Inputs) {
            if (!inventory.Contains(input.Item, input.Stats, input.Amount))
                return false;
        }

        return true;
    }

    protected override int GetInputAmount(InventoryItem item) {
        if (!TryGetUserInventory(out var inventory))
            return 0;

        return inventory.GetAmount(item.Item, item.Stats, int.MaxValue);
    }

    /// <summary>
    /// Returns the per-set amount of the first compatible input times the loaded sets, e.g. 2 per
    /// set with 3 loaded gives 6.
    /// </summary>
    public override int GetLoadedAmount(ItemDefinition item, PropertySetReader stats) {
        if (m_loadedInputs != null && m_loadedInputAmount > 0) {
            foreach (var input in m_loadedInputs.Inputs) {
                if (input.IsCompatible(item, stats))
                    return input.Amount * m_loadedInputAmount;
            }
        }

        return 0;
    }

    protected override bool TrySyncInputs() {
        if (TryGetUserInventory(out var inventory))
            return SyncInputs(inventory);

        // With no user inventory nothing can move, so this only reports whether the active recipe
        // already has inputs loaded.
        return ActiveRecipe == m_loadedInputs && m_loadedInputAmount > 0;
    }

    private bool SyncInputs(Inventory inventory) {
        Recipe recipe = QueueSize != 0 ? ActiveRecipe : null;

        // A changed or emptied recipe first hands back every held set; if the inventory refuses
        // one, sync stops with some sets still loaded.
        if (recipe != m_loadedInputs) {
            while (m_loadedInputAmount > 0) {
                if (!TryReturnInputs(inventory))
                    return false;
            }
        }

        if (recipe != null) {
            // Manual mode holds a single set; otherwise the target is the queue capped by the
            // output's MaxStack, e.g. queue 3 and MaxStack 10 give 3.
            int amount = (int) (m_manual ? 1u : Math.Min((uint) recipe.Output.Item.MaxStack, (uint) QueueSize));

            // Loads one set at a time until the target is met or the inventory lacks inputs.
            do ; while (
                m_loadedInputAmount < amount &&
                TryLoadInputs(inventory)
            );
            // Returns surplus sets one at a time, for example after the queue shrank.
            do ;
            while (
                m_loadedInputAmount > amount &&
                TryReturnInputs(inventory)
            );

            // Trims the queue to what could be loaded: a queue of 5 with only 3 sets loaded
            // becomes 3.
            QueueSize = Math.Min(QueueSize, m_loadedInputAmount);
        }

        return recipe == m_loadedInputs && m_loadedInputAmount > 0;
    }

    private bool TryLoadInputs(Inventory inventory) {
        if (inventory.RemoveBatch(ActiveRecipe.UniqueInputs)) {
            m_loadedInputs = ActiveRecipe;
            m_loadedInputAmount += 1;

            return true;
        }

        return false;
    }

    private bool TryReturnInputs(Inventory inventory) {
        // Relies on m_loadedInputs being set whenever the count is positive, which TryLoadInputs
        // and Load maintain.
        if (inventory.AddBatch(m_loadedInputs.UniqueInputs, 1)) {
            m_loadedInputAmount -= 1;

            return true;
        }

        return false;
    }


    protected override void OnDeath(
        DeathEvent eventArgs,
        List<InventoryItem> dropItemList
    ) {
        base.OnDeath(eventArgs, dropItemList);

        if (m_loadedInputs != null && m_loadedInputAmount > 0) {
            foreach (var input in m_loadedInputs.UniqueInputs) {
                var item = input;
                // Drops all held sets: an input of 2 per set with 3 sets loaded adds 6 of that
                // item.
                item.Amount *= m_loadedInputAmount;

                dropItemList.Add(item);
            }
        }
    }


    void IPersistentBehaviourBase<DataWorkbench>.Save(DataWorkbench data) {
        Save(data);

        data.LoadedInputs = m_loadedInputs;
        data.LoadedInputAmount = m_loadedInputAmount;
        data.StoredItemAmount = StoredItemCount;
    }

    void IPersistentBehaviour<DataWorkbench>.Load(DataWorkbench data) {
        Load(data);

        m_loadedInputs = data.LoadedInputs;
        // A missing saved recipe forces the count to zero so no sets are held without a recipe.
        m_loadedInputAmount = m_loadedInputs != null ? data.LoadedInputAmount : 0;
        StoredItemCount = data.StoredItemAmount;
    }


    bool IRemoveCondition.Evaluate(GameObject player, out string errorNotificationId) {
        // Take out any items from OutputSlot
        TakeItems(player);

        // Stored output left after TakeItems blocks removal.
        if (StoredItemCount > 0) {
            errorNotificationId = "CannotDeconstructWorktable";
            return false;
        }

        if (m_loadedInputs == null || m_loadedInputAmount == 0) {
            errorNotificationId = null;
            return true;
        }

        // All held sets go back to the player in one batch; the recipe is then cleared so nothing
        // is reloaded.
        if (player.TryGetComponentSafe<Inventory>(out var inventory)
            && inventory.AddBatch(m_loadedInputs.UniqueInputs, m_loadedInputAmount)
        ) {
            m_loadedInputAmount = 0;
            ActiveRecipe = null;

            errorNotificationId = null;
            return true;
        }

        errorNotificationId = "CannotDeconstructWorktable";
        return false;
    }
}
