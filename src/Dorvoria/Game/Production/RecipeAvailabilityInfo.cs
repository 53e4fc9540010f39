/*
 * Collects, for one recipe at a time, its output's stats, the inputs with required and available
 * amounts, the compatible modules and the required upgrades. Reset must come first: it clears
 * everything and sets the output stats, and the Add methods then fill the lists. The read-only
 * views and the Has and Requires properties report on what was added.
 */
using System.Collections.Generic;

/// <summary>What a producer needs for a recipe and what it has: inputs, production modules, upgrades.</summary>
public class RecipeAvailabilityInfo
{
    public struct InputInfo
    {
        public ItemDefinition Item;
        public int AmountRequired;
        public int AmountAvailable;
    }

    public struct ModuleInfo
    {
        public ItemDefinition Module;
        public bool Installed;
        public bool Active;
    }

    public struct UpgradeInfo
    {
        public ItemDefinition Upgrade;
        public bool Installed;
    }

    /// <summary>
    /// The lists are reused across Reset calls, so one instance can describe recipe after recipe.
    /// </summary>
    private readonly List<InputInfo> m_inputs = new List<InputInfo>(8);
    private readonly List<ModuleInfo> m_modules = new List<ModuleInfo>(8);
    private readonly List<UpgradeInfo> m_upgrades = new List<UpgradeInfo>(4);
    private readonly PropertySet m_outputStats = new PropertySet(8);

    public Recipe Recipe { get; private set; }
    public bool IsDrillshipProducible;
    public ListReader<InputInfo> Inputs => m_inputs;
    public ListReader<ModuleInfo> CompatibleModules => m_modules;
    public ListReader<UpgradeInfo> RequiredUpgrades => m_upgrades;
    public ListReader<PropertyItem> OutputStats => m_outputStats.Items;
    /// <summary>
    /// False when no module was added.
    /// </summary>
    public bool HasActiveModule => m_modules.Exists(s => s.Active);
    public bool RequiresUpgrades => m_upgrades.Count > 0;
    /// <summary>
    /// True on an empty list, so with no required upgrades this holds; check RequiresUpgrades to
    /// tell the cases apart.
    /// </summary>
    public bool HasUpgradesInstalled => m_upgrades.TrueForAll(s => s.Installed);

    /// <summary>Starts the info of the recipe: its output's stats, nothing else.</summary>
    public void Reset(Recipe recipe)
    {
        Recipe = recipe;
        // Cleared here; only a caller can set it again.
        IsDrillshipProducible = false;
        m_inputs.Clear();
        m_modules.Clear();
        m_upgrades.Clear();
        // The item's base stats come first and the recipe's output stats are set over them;
        // recipe, its Output and Output.Item must not be null.
        m_outputStats.SetStats(recipe.Output.Item.Stats);
        foreach (var stat in recipe.Output.Stats.Items)
            m_outputStats.Set(stat);
    }

    public void AddInput(ItemDefinition item, int amountRequired, int amountAvailable)
    {
        m_inputs.Add(new InputInfo { Item = item, AmountRequired = amountRequired, AmountAvailable = amountAvailable });
    }

    /// <summary>
    /// AddCompatibleModule does not check for duplicates itself, so this test lets callers skip a
    /// module already listed.
    /// </summary>
    public bool HasCompatibleModule(ItemDefinition module) => m_modules.Exists(s => s.Module == module);

    public void AddCompatibleModule(ItemDefinition module, bool installed, bool active)
    {
        m_modules.Add(new ModuleInfo { Module = module, Installed = installed, Active = active });
    }

    public void AddRequiredUpgrade(ItemDefinition upgrade, bool installed)
    {
        m_upgrades.Add(new UpgradeInfo { Upgrade = upgrade, Installed = installed });
    }
}
