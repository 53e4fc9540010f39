/*
 * A train production station that takes recipe inputs from the train's online cargo and advances
 * progress scaled by production points from its factory-type group. Finished outputs are either
 * installed as upgrades or stored back into cargo. Awake finds the parent TrainProduction,
 * OnlineCargo and TrainUpgrades and registers the station as both producer and queue;
 * SetFactoryType redoes that registration and OnDestroy undoes it. TrySyncInputs moves the active
 * recipe's inputs out of cargo in one batch, and m_loadedInputs tracks them until the output is
 * stored, the recipe changes, or the station is removed or destroyed. On load, saved loose input
 * items are force-added to the cargo's fallback inventory once loading has finished.
 */
using System.Collections.Generic;
using System.Linq;

public class FactoryStation : Producer, IPersistentBehaviour<DataFactoryModule>, IProductionQueue, IRemoveCondition {
	
	OnlineCargo            m_cargo;
	
	TrainUpgrades          m_upgrades;
	TrainProduction        m_production;
	/// <summary>
	/// Group for m_factoryType inside m_production. Its modules decide which recipes are valid, and
	/// it hands out production points shared by weight. It is set in Awake and SetFactoryType.
	/// </summary>
	TrainProduction.GroupInfo m_productionGroup;
	
	[UnityEngine.SerializeField] EnergyConsumer m_consumer;
	
	[NotNull, UnityEngine.SerializeField] FactoryType m_factoryType;
	[NotNull, UnityEngine.SerializeField] FactoryTexts m_texts;
	
	[UnityEngine.SerializeField] [UnityEngine.Tooltip("Automatically installs upgrade when produced")]
	bool                   m_autoInstall = false;
	
	[UnityEngine.SerializeField] [UnityEngine.Tooltip("Ignore item stats when consuming recipe inputs")]
	bool                   m_ignoreStats = false;
	
	[UnityEngine.SerializeField] [UnityEngine.Tooltip("Production weight, how much production points to use relative to other production stations")]
	float                  m_weight = 1;
	
	/// <summary>
	/// Recipe whose unique inputs have already been removed from cargo and are held by the station;
	/// null when nothing is loaded.
	/// </summary>
	Recipe                 m_loadedInputs;
	
	
	public FactoryType FactoryType => m_factoryType;
	public TrainProduction TrainProduction => m_production;
	
	/// <summary>
	/// Cargo needs at least one inventory to count; GetState uses this to report that the input or
	/// output inventory is unavailable.
	/// </summary>
	public bool OnlineCargoAvailable => m_cargo != null ? m_cargo.Inventories.Count > 0 : false;
	
	[Display(50)]
	public Recipe LoadedInputs => m_loadedInputs;
	
	protected override ProducerTexts Texts => m_texts;
	
	/// <summary>
	/// At most one entry is exposed: the active recipe, with QueueSize as its amount. It is zero
	/// when there is no recipe or the size is zero.
	/// </summary>
	int IProductionQueue.QueueSize => ActiveRecipe == null || QueueSize == 0 ? 0 : 1;
	/// <summary>
	/// queueIndex is ignored, because only the single entry above exists.
	/// </summary>
	RecipeAmount IProductionQueue.this[int queueIndex] => new RecipeAmount { Recipe = ActiveRecipe, Amount = QueueSize };
	
	protected override void Awake() {
		base.Awake();
		
		// m_production must be found before the group is fetched and before registration below.
		m_production = GetComponentInParent<TrainProduction>();
		m_cargo      = GetComponentInParent<OnlineCargo>();
		m_productionGroup = m_production.GetOrCreate(m_factoryType);
		m_upgrades   = GetComponentInParent<TrainUpgrades>();
		m_production.RegisterQueue(this);
		m_production.RegisterProducer(this);
	}
	
	void OnDestroy() {
		m_production.UnregisterProducer(this);
		m_production.UnregisterQueue(this);
	}
	
	void OnDisable() {
		if (m_consumer != null) {
			m_consumer.enabled = false;
		}
	}
	
	/// <summary>
	/// Producing requires a deployed (active) module, while queueing accepts any module in the
	/// group. So a recipe can be queued before its module is deployed.
	/// </summary>
	public override bool IsProducible(Recipe recipe) {
		return base.IsQueueable(recipe) && ValidateModule(recipe, true);
	}
	
	public override bool IsQueueable(Recipe recipe) {
		return base.IsQueueable(recipe) && ValidateModule(recipe, false);
	}
	
	public override bool IsVisible(Recipe recipe) {
		return base.IsVisible(recipe) && ValidateUpgrade(recipe) && (m_upgrades == null || m_upgrades.IsVisible(recipe.Output.Item));
	}
	
	/// <summary>
	/// Checks run in priority order. For example, with a valid active recipe, QueueSize 2, Progress
	/// 0 and cargo present but inputs short, the result is InputMissing. Any progress strictly
	/// between 0 and 1 gives Default.
	/// </summary>
	protected override ProducerState GetState() {
		if (ActiveRecipe == null) {
			return ProducerState.Default;
		}
		else if (!ValidateUpgrade(ActiveRecipe)) {
			return ProducerState.TechnologyMissing;
		}
		else if (!ValidateModule(ActiveRecipe, true)) {
			return ProducerState.ProductionUnitMissing;
		}
		else if (QueueSize == 0 || (Progress > 0f && Progress < 1f)) {
			return ProducerState.Default;
		}
		else if (QueueSize != 0 && Progress == 0f && !OnlineCargoAvailable) {
			return ProducerState.InputInventoryUnavailable;
		}
		else if (QueueSize != 0 && Progress == 0f && InputsMissing) {
			return ProducerState.InputMissing;
		}
		else if (Progress == 1f && !OnlineCargoAvailable) {
			return ProducerState.OutputInventoryUnavailable;
		}
		else if (Progress == 1f) {
			return ProducerState.OutputFull;
		}
		return ProducerState.Default;
	}
	
	public override InventoryBase GetPullInventory() => m_cargo;
	public override InventoryBase GetPushInventory() => m_cargo;
	
	public void SetTexts(FactoryTexts texts) {
		m_texts = texts;
	}
	
	public bool ValidateUpgrade(Recipe recipe) {
		// A null RequiredUpgrades list counts as empty, so a missing TrainUpgrades fails only
		// recipes that need upgrades.
		foreach (var upgrade in recipe.RequiredUpgrades ?? EmptyArray<ItemDefinition>.Value) {
			if (m_upgrades == null || !m_upgrades.Upgrades.Contains(upgrade)) {
				return false;
			}
		}
		if (RecipeMemory.Instance != null && !RecipeMemory.Instance.IsAvailable(recipe)) {
			return false;
		}
		return true;
	}
	
	public bool ValidateModule(Recipe recipe, bool deployed) {
		// Recipes in the production's default categories need no module at all.
		if (m_production != null && recipe.HasCategory(m_production.DefaultCategories)) {
			return true;
		}
		
		if ( m_productionGroup == null )
			return false;
		
		// deployed selects ActiveModules, otherwise every module in the group; one shared category
		// with the recipe is enough.
		var modules = deployed ? m_productionGroup.ActiveModules : m_productionGroup.Modules;
		foreach (var module in modules) {
			if (HasModuleCategory(module, recipe)) {
				return true;
			}
		}
		return false;
	}

	public void SetFactoryType(FactoryType factoryType) {
		// Unregister under the old type before switching, then re-register once the new group has
		// been fetched.
		if (m_production != null) {
			m_production.UnregisterProducer(this);
			m_production.UnregisterQueue(this);
		}
		m_factoryType = factoryType;
		if (m_production != null) {
			m_productionGroup = m_production.GetOrCreate(factoryType);
			m_production.RegisterQueue(this);
			m_production.RegisterProducer(this);
		}
	}
	
	protected bool HasModuleCategory(ProductionModule module, Recipe recipe) {
		foreach (var category in module.Categories) {
			if (recipe.Categories.Contains(category)) {
				return true;
			}
		}
		return false;
	}
	
	protected override void UpdateClient() {
		base.UpdateClient();
		if (m_consumer != null) {
			// The energy consumer runs on the client only while visible progress is positive, and
			// production points are also allocated there.
			m_consumer.enabled = m_viewProgressPerSecond > 0;
		}
		if (m_viewProgressPerSecond > 0) {
			m_productionGroup.AllocateProductionPoints(m_weight);
		}
	}

	protected override bool PreProcess() {
		// A weight of 0 stops processing entirely. A consumer that draws energy is enabled only
		// when valid, and being unpowered blocks progress.
		bool isValid = m_weight > 0 && base.PreProcess();
		if ( m_consumer != null && m_consumer.EnergyPerSecond > 0) {
			m_consumer.enabled = isValid;
			isValid &= m_consumer.IsPowered;
		}
		return isValid;
	}

	protected override void UpdateProgress(float progressPerSecond) {
		// Progress is scaled by this station's share of the group's points. If the allocation
		// returns 0.5, then 0.2 per second becomes 0.1.
		progressPerSecond *= m_productionGroup.AllocateProductionPoints(m_weight);
		base.UpdateProgress(progressPerSecond);
	}
	
	/// <summary>
	/// Outputs are stored directly in TryCreateOutput, so there is no separate push step.
	/// </summary>
	protected override void TryPushOutput() {}
	
	protected override bool TryCreateOutput() {
		if (TryStore(ActiveRecipe.Output)) {
			// Loaded inputs are consumed here: they are cleared without being returned to cargo.
			m_loadedInputs = null;
			OnRecipeProduced(ActiveRecipe);
			return true;
		}
		return false;
	}
	
	bool TryStore(InventoryItem item) {
		// Auto-install applies only to a single item without the exclude stat, on a player-owned
		// crew, when the item is not yet installed and Add reports that something was added.
		// Otherwise the whole output batch goes to cargo.
		if (
			m_autoInstall &&
			item.Amount == 1 &&
			!item.Item.Stats.Contains(RuntimeAssetCache<CommonStats>.Instance.AutoInstallExclude) &&
			m_upgrades != null &&
			m_upgrades.Crew != null &&
			m_upgrades.Crew.IsPlayerOwned &&
			!m_upgrades.IsInstalled(ActiveRecipe.Output.Item) &&
			m_upgrades.Add(gameObject, ActiveRecipe.Output.Item, ActiveRecipe.Output.Stats, item.Amount) > 0
		) {
			return true;
		}
		
		if (m_cargo != null && m_cargo.AddBatch(this.gameObject, ActiveRecipe.Output.Item, ActiveRecipe.Output.Stats, ActiveRecipe.Output.Amount)) {
			return true;
		}
		
		return false;
	}
	
	void OnRecipeProduced(Recipe recipe) {
		// The produced-modules train stat is increased by the output amount only when the output
		// item carries modules.
		if (recipe.Output.Item.GetModules().Any()) {
			RuntimeAssetCache<CommonStats>.Instance.ModulesProduced.IncrementTrainStat(m_upgrades.gameObject, recipe.Output.Amount);
		}
	}
	
	public override bool HasInputs(Recipe recipe) {
		if (m_cargo == null) {
			return false;
		}
		
		foreach (var item in recipe.Inputs) {
			// Loaded items are subtracted before checking cargo. If 5 are needed and 3 are loaded,
			// cargo must hold 2.
			int itemAmount = item.Amount - GetLoadedAmount(item.Item, item.Stats);
			if (itemAmount > 0 && GetCargoAmount(item) < itemAmount) {
				return false;
			}
		}
		return true;
	}
	
	protected override int GetInputAmount(InventoryItem item) {
		// Loaded inputs count only before progress starts, because after that they are being
		// consumed.
		int itemAmount = Progress == 0f ? GetLoadedAmount(item.Item, item.Stats) : 0;
		if ( m_cargo != null ) {
			itemAmount += GetCargoAmount(item);
		}
		return itemAmount;
	}
	
	int GetCargoAmount(InventoryItem item) {
		// With m_ignoreStats, every stack of the item counts, whatever its stats.
		if (m_ignoreStats) {
			return m_cargo.GetAmount(item.Item, int.MaxValue);
		}
		return m_cargo.GetAmount(item.Item, item.Stats, int.MaxValue);
	}
	
	public override void GetRecipeInfo(Recipe recipe, RecipeAvailabilityInfo info) {
		base.GetRecipeInfo(recipe, info);
		
		// Each module of this factory type that matches the recipe is listed once, with flags for
		// whether the group owns it and whether it is active.
		info.IsDrillshipProducible = m_production != null && recipe.HasCategory(m_production.DefaultCategories);
		foreach (var module in RuntimeAssetCache<GameResources>.Instance.ProductionModules) {
			if (module.FactoryType == m_factoryType && HasModuleCategory(module, recipe) && !info.HasCompatibleModule(module.ItemObject.Item)) {
				bool hasModule   = m_productionGroup != null && m_productionGroup.HasModule(module.ItemObject.Item);
				bool hasActive   = hasModule && TrainProductionExtensions.HasActiveModule(m_productionGroup, module.ItemObject.Item);
				info.AddCompatibleModule(module.ItemObject.Item, hasModule, hasActive);
			}
		}
		// Each required upgrade is reported together with whether the train has it installed.
		foreach (var upgrade in recipe.RequiredUpgrades ?? EmptyArray<ItemDefinition>.Value) {
			info.AddRequiredUpgrade(upgrade, m_upgrades != null && m_upgrades.Upgrades.Contains(upgrade));
		}
	}
	
	protected override bool TrySyncInputs() {
		if (m_cargo == null) {
			return false;
		}
		
		// Inputs should be loaded only for an active recipe with a non-empty queue; otherwise the
		// target is null, so loaded inputs are returned.
		var activeRecipe = (QueueSize != 0 ? ActiveRecipe : null);
		if (m_loadedInputs == activeRecipe) {
			return true;
		}
		else {
			// Old inputs go back first, so loading for a new recipe always starts from an empty
			// slot; TryLoadInputs refuses while anything is loaded.
			if (m_loadedInputs != null && !TryReturnInputs(m_cargo)) {
				return false;
			}
			if (activeRecipe != null && !TryLoadInputs(m_cargo)) {
				return false;
			}
		}
		return true;
	}
	
	public override int GetLoadedAmount(ItemDefinition item, PropertySetReader stats) {
		if (m_loadedInputs == null) {
			return 0;
		}
		if (m_ignoreStats) {
			int result = 0;
			// Ignoring stats, amounts of every matching entry are summed.
			foreach (var loadedItem in m_loadedInputs.UniqueInputs) {
				if (loadedItem.Item == item) {
					result += loadedItem.Amount;
				}
			}
			return result;
		}
		return m_loadedInputs.UniqueInputs.GetAmount(item, stats);
	}
	
	bool TryLoadInputs(InventoryBase source) {
		// Loading happens only when nothing is loaded and the batch removal (stat-aware or not)
		// succeeds.
		if (m_loadedInputs == null && (m_ignoreStats ? source.RemoveBatchIgnoreStats(gameObject, ActiveRecipe.UniqueInputs) : source.RemoveBatch(gameObject, ActiveRecipe.UniqueInputs))) {
			m_loadedInputs = ActiveRecipe;
			return true;
		}
		return false;
	}
	
	bool TryReturnInputs(InventoryBase target) {
		// Nothing loaded counts as a successful return.
		if (m_loadedInputs == null) {
			return true;
		}
		if (target.AddBatch(gameObject, m_loadedInputs.UniqueInputs)) {
			m_loadedInputs = null;
			return true;
		}
		return false;
	}
	
	protected override void OnDeath(DeathEvent eventArgs, List<InventoryItem> dropItemList) {
		// If returning to cargo fails, m_loadedInputs stays set and the inputs are added to the
		// drop list below.
		TryReturnInputs(m_cargo);
		base.OnDeath(eventArgs, dropItemList);
		if (m_loadedInputs != null) {
			foreach (var item in m_loadedInputs.UniqueInputs) {
				dropItemList.Add(item);
			}
		}
	}
	
	void IPersistentBehaviour<DataFactoryModule>.Load(DataFactoryModule data) {
		Load(data);
		
		m_weight         = data.Weight;
		m_loadedInputs   = data.LoadedInputsRecipe;
		
		if (data.LoadedInputs != null && data.LoadedInputs.Length != 0 && data.LoadedInputs.Any(s => s.Amount > 0 && s.Item != null)) {
			var items = ArrayHelper.Select(data.LoadedInputs, s => (InventoryItem)s);
			// The restore is deferred to PostLoad so the cargo and its fallback inventory are
			// available.
			PersistentContext.Current.PostLoad += () => {
				if (m_cargo.TryGetFallbackInventory(out var fallback)) {
					fallback.ForceAdd(new InventoryReader(items, items.Length));
				}
			};
		}
	}
	
	void IPersistentBehaviourBase<DataFactoryModule>.Save(DataFactoryModule data) {
		Save(data);
		
		data.Weight           = m_weight;
		data.LoadedInputsRecipe = m_loadedInputs;
	}

	bool IRemoveCondition.Evaluate(UnityEngine.GameObject player, out string errorNotificationId) {
		// Stored items go to the player first; anything left blocks removal. Loaded inputs are
		// then returned to cargo, or else to the player's inventory, and success clears
		// ActiveRecipe.
		TakeItems(player);
		if (StoredItemCount > 0) {
			errorNotificationId = "CannotDeconstructStation";
			return false;
		}
		if (TryReturnInputs(m_cargo)) {
			ActiveRecipe = null;
			errorNotificationId = null;
			return true;
		}
		if (player.TryGetComponentSafe(out Inventory inventory) && TryReturnInputs(inventory)) {
			ActiveRecipe = null;
			errorNotificationId = null;
			return true;
		}
		errorNotificationId = "CannotDeconstructStation";
		return false;
	}
}
