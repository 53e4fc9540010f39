/*
 * Drives a factory panel from the components found on Context and User, re-caching them every
 * frame in Update and copying progress, running state, stored items, push storage and upgrade
 * availability into the widgets. Player actions such as pause, notifications, queue changes,
 * taking items, upgrading and adding recipes go to the sync component, or to the producer through
 * ProducerUpgrader. Recipe lists ask the producer about visibility, queueability and colors.
 * WriteInfo fills a shared availability snapshot through GetRecipeInfo, and its section writers
 * then read that snapshot. The upgrade tooltip is built in a static writer that every instance
 * shares.
 */
using Rock;
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FactoryUi : UiContext, IFactoryUi
{
	public Slider Progress;
	public Image ItemPreview;
	public TextMeshProUGUI Amount;
	public TextMeshProUGUI FactoryName;
	public TextMeshProUGUI RecipeAmount;
	public Toggle RunningToggle;
	public Toggle NotificationToggle;
	public Button TakeItemsButton;
	public Button StorageButton;
	public Button UpgradeButton;
	public TooltipText UpgradeTooltip;

	public string AmountFormat = "{0}";
	public string RecipeAmountFormat = "{0}x";

	public RichTextStyles Styles;
	public FactoryTexts Texts;

	[Tooltip("Recipe color when valid")]
	public Color NormalBackgroundColor = new Color(0, 0, 0, 0);
	[Tooltip("Recipe color when valid")]
	public Color NormalOverlayColor = new Color(1, 1, 1, 1);
	[Tooltip("Recipe color when some inputs are missing")]
	public Color MissingMaterialsBackgroundColor = Color.yellow;
	[Tooltip("Recipe color when some inputs are missing")]
	public Color MissingMaterialsOverlayColor = Color.yellow;
	[Tooltip("Recipe color when validation fails (e.g. required module is not available)")]
	public Color ValidationFailedBackgroundColor = Color.red;
	[Tooltip("Recipe color when validation fails (e.g. required module is not available)")]
	public Color ValidationFailedOverlayColor = Color.red;

	/// <summary>
	/// Shown only while the producer uses internal storage and holds at least one stored item.
	/// </summary>
	[NotNull]
	public GameObject TakeItemsEnabled;

	private ItemObject m_object;
	private Upgradable m_upgradable;
	private Producer m_producer;
	private ProducerSync m_producerSync;
	private RecipeProducedEventHandler m_notification;
	private Inventory m_userInventory;
	private DrillshipObjectHealth m_health;
	private TrainUpgrades m_upgrades;

	/// <summary>
	/// Shared by every instance. CreateUpgradeTooltip clears it and returns its buffer, so the
	/// returned text is overwritten by the next tooltip build and must be used before then.
	/// </summary>
	private static RichTextWriter m_writer = new RichTextWriter(256);
	/// <summary>
	/// Shared snapshot. WriteInfo refreshes it through GetRecipeInfo before the Write* helpers read
	/// it, so those helpers must not be called on their own.
	/// </summary>
	private static RecipeAvailabilityInfo m_availabilityInfo = new RecipeAvailabilityInfo();

	public bool IsRunning
	{
		// Reads as false, and assignments are ignored, while no sync component is cached.
		get => m_producerSync != null && m_producerSync.IsRunning;
		set
		{
			if (m_producerSync != null)
				m_producerSync.IsRunning = value;
		}
	}

	public ProducerState ProductionState => m_producerSync != null ? m_producerSync.State : ProducerState.Default;
	public Recipe ActiveRecipe => m_producerSync != null ? m_producerSync.ActiveRecipe : null;
	public float ProductionProgress => m_producerSync != null ? m_producerSync.Progress : 0;

	/// <summary>
	/// QueueInfinite sets this to -1, and QueuePlus and QueueMinus treat negative values separately
	/// from counts.
	/// </summary>
	public int QueueSize
	{
		get => m_producerSync != null ? m_producerSync.QueueSize : 0;
		set
		{
			if (m_producerSync != null)
				m_producerSync.QueueSize = value;
		}
	}
	
	/// <summary>
	/// True only for a Worktable that does not use internal storage.
	/// </summary>
	public bool IsManual => m_producer.TryCast<Worktable>(out var worktable) && !worktable.UsesInternalStorage;

	public Recipe Recipe => m_producerSync != null ? m_producerSync.ActiveRecipe : null;
	/// <summary>
	/// The explicit interface members fall back to an empty array or null when no producer is
	/// cached.
	/// </summary>
	ArrayReader<RecipeCategory> IFactoryUi.Categories => m_producer != null ? m_producer.Categories : EmptyArray<RecipeCategory>.Value;
	GameObject IFactoryUi.Factory => m_producer != null ? m_producer.gameObject : null;
	IRecipeGrouping IFactoryUi.Grouping => m_producer.Grouping;
	int IFactoryUi.QueueSize { get => QueueSize; set => QueueSize = value; }
	Recipe IFactoryUi.Recipe { get => Recipe; set { } }

	protected virtual void Update()
	{
		// Components are resolved before any widget is written. The lines below dereference
		// m_object, m_producer and m_producerSync without checks, so the context must provide
		// them.
		Context.TryCacheComponentSafe(ref m_object);
		Context.TryCacheComponentSafe(ref m_producer);
		Context.TryCacheComponentSafe(ref m_producerSync);
		Context.TryCacheComponentSafe(ref m_notification);
		Context.TryCacheComponentSafe(ref m_upgradable);
		
		// Upgrades come only from the health component; without it m_upgrades is null, which makes
		// CanUpgrade false.
		m_upgrades = Context.TryCacheComponentSafe(ref m_health) ? m_health.Upgrades : null;
		
		User.TryCacheComponentSafe(ref m_userInventory);

		FactoryName.text = m_object.Item.Name;
		Progress.normalizedValue = m_producerSync.Progress;
		RunningToggle.gameObject.SetActive(m_producerSync.CanPause);
		RunningToggle.isOn = m_producerSync.IsRunning;
		NotificationToggle.gameObject.SetActive(m_notification != null);
        NotificationToggle.isOn = m_notification != null && m_notification.enabled;

        // The take button stays visible with zero stored items but is not interactable, and the
        // enabled marker is hidden.
        TakeItemsButton.gameObject.SetActive(m_producer.UsesInternalStorage);
        
		if (m_producer.UsesInternalStorage)
		{
			bool enabled = m_producerSync.StoredItemAmount > 0;
			TakeItemsButton.interactable = enabled;
			TakeItemsEnabled.SetActive(enabled);
		}
		
		var pushInventory = m_producer.GetPushInventory();
		// Hidden when there is no push inventory or when that inventory sits on the user object
		// itself.
		StorageButton.gameObject.SetActive(pushInventory != null && pushInventory.gameObject != User);
		
		SetItemPreview(m_producerSync.ActiveRecipe);

		// The tooltip text is rebuilt only while the tooltip is showing.
		if (UpgradeTooltip != null && UpgradeTooltip.IsActive)
		{
			UpgradeTooltip.SetText(CreateUpgradeTooltip());
		}

		UpgradeButton.interactable = CanUpgrade();
	}

	void SetItemPreview(Recipe recipe)
	{
		// The icon is hidden when there is no recipe, no output item or no icon.
		var item = recipe != null ? recipe.Output.Item : null;
		var sprite = item != null ? item.Icon : null;
		ItemPreview.overrideSprite = sprite;
		ItemPreview.gameObject.SetActive(sprite != null);
		
		// The multiplier label appears only for outputs other than one unit. For example, an
		// amount of 3 with "{0}x" gives "3x", while an amount of 1 hides the label.
		if (recipe != null && recipe.Output.Amount != 1)
		{
			RecipeAmount.SetTextFormat(RecipeAmountFormat, recipe.Output.Amount);
			RecipeAmount.enabled = true;
		}
		else
		{
			RecipeAmount.enabled = false;
		}

		if (m_producer.UsesInternalStorage)
		{
			Amount.gameObject.SetActive(true);
			Amount.SetTextFormat(AmountFormat, m_producerSync.StoredItemAmount);
		}
		else
		{
			Amount.gameObject.SetActive(false);
		}
	}

	public void TakeItems()
	{
		m_producerSync.TakeItems(User);
	}

	/// <summary>
	/// Requires an upgradable, a crew on the installed upgrades and the local player in that crew,
	/// and only then asks ProducerUpgrader.
	/// </summary>
	public bool CanUpgrade() => m_upgradable != null 
		&& m_upgrades != null 
		&& m_upgrades.Crew != null 
		&& m_upgrades.Crew.IsCrew(Player.Local) 
		&& ProducerUpgrader.CanUpgrade(m_upgradable, m_producer, m_userInventory, m_upgrades);
	
	public void Upgrade()
	{
		// Checks again because the button state comes from the previous frame.
		if (CanUpgrade())
		{
			ProducerUpgrader.UpgradeProducer(m_producerSync);
		}
	}

	/// <summary>
	/// Builds the title, description and a blank line, then one line per cost, then required
	/// upgrades, then a production warning. CloseTags ends whatever style is still open.
	/// </summary>
	StringBuilder CreateUpgradeTooltip()
	{
		m_writer.Text.Clear();
		m_writer.Styles = Styles.Styles;
		
		if (m_upgradable != null)
		{
			var texts = Texts;
			
			m_writer.CurrentStyle = "Title";
			// Passes an amount of 1, so the title never shows a multiplier.
			m_writer.Text.ConcatFormat(texts.TitleFormat, m_upgradable.Upgrade.Item.Name, 1);
			m_writer.Text.AppendLine();
			
			m_writer.AppendString("Text", m_upgradable.Upgrade.Item.Description);
			m_writer.Text.AppendLine();
			
			m_writer.Text.AppendLine();
			
			foreach (var cost in m_upgradable.Cost)
			{
				int available = m_userInventory.GetAmount(cost.Item);
				
				// Short costs show the amount in the error style followed by what the user holds.
				// For example, a cost of 5 with 3 available gives an error-styled "5 item"
				// followed by the available count 3.
				if (available >= cost.Amount)
				{
					m_writer.CurrentStyle = "Text";
					m_writer.Text.ConcatFormat(texts.InputFormat.Text, cost.Amount, cost.Item.Name);
				}
				else
				{
					m_writer.CurrentStyle = "TextError";
					m_writer.Text.ConcatFormat(texts.InputFormat.Text, cost.Amount, cost.Item.Name);

					m_writer.CurrentStyle = "Text";
					m_writer.Text.ConcatFormat(texts.InputAvailableFormat.Text, available);
				}
				
				m_writer.Text.AppendLine();
			}

			if (m_upgradable.RequiredUpgrades.Count > 0)
			{
				m_writer.Text.AppendLine();

				// The heading is an error unless IsInstalled accepts the whole list; each entry
				// below is then marked individually.
				if (m_upgrades != null && m_upgrades.IsInstalled(m_upgradable.RequiredUpgrades))
				{
					m_writer.AppendString("Subtitle", texts.RequiredUpgrades);
				}
				else
				{
					m_writer.AppendString("SubtitleError", texts.RequiredUpgradesMissing);
				}
				
				foreach (var item in m_upgradable.RequiredUpgrades)
				{
					m_writer.Text.AppendLine();
					
					if (m_upgrades != null && m_upgrades.Upgrades.Contains(item))
					{
						m_writer.AppendString("Text", item.Name);
						m_writer.Text.Append(texts.Installed);
					}
					else
					{
						m_writer.AppendString("TextError", item.Name);
						m_writer.Text.Append(texts.Missing);
					}
				}
			}
			
			// Reads progress from the producer itself, not the sync component. Any progress other
			// than zero adds the warning.
			if (m_producer.Progress != 0)
			{
				m_writer.Text.AppendLine();
				m_writer.Text.AppendLine();
				m_writer.AppendString("TextError", texts.CannotUpgradeDuringProduction);
			}
		}
		
		m_writer.CloseTags();
		return m_writer.Text;
	}

	public void TogglePause()
	{
		IsRunning = !IsRunning;
	}

	public void ToggleIsRunning(bool isRunning)
	{
		IsRunning = isRunning;
	}

    public void ToggleNotification(bool enabled)
    {
        if (m_notification != null)
        {
            m_notification.enabled = enabled;
        }
    }

    public int GetModifier() => InputMultiplierHelper.GetMultiplier();

	/// <summary>
	/// Increases only from zero or above, so an infinite queue (-1) stays unchanged. For example, 2
	/// with a multiplier of 10 becomes 12.
	/// </summary>
	public void QueuePlus()
	{
		if (QueueSize >= 0)
			QueueSize += GetModifier();
	}

	public void QueueMinus()
	{
		// The subtraction is capped at the current size, so 3 with a multiplier of 10 becomes 0; a
		// negative size becomes 1.
		if (QueueSize > 0)
			QueueSize -= Math.Min(QueueSize, GetModifier());
		else if (QueueSize < 0)
			QueueSize = 1;
	}

	public void QueueInfinite()
	{
		QueueSize = -1;
	}

	bool IFactoryUi.IsVisible(Recipe recipe)
	{
		return m_producer != null && m_producer.IsVisible(recipe);
	}

	public void AddRecipe(Recipe recipe, int count)
	{
		if (m_producerSync != null)
			m_producerSync.AddRecipeAmount(recipe, count);
	}

	public bool IsQueueable(Recipe recipe)
	{
		return m_producer != null && m_producer.IsQueueable(recipe);
	}

    public Pair<Color, Color> GetColor(Recipe recipe)
    {
		// A missing producer or recipe gets the normal colors.
		if (m_producer == null || recipe == null)
		{
			return new Pair<Color, Color>(NormalBackgroundColor, NormalOverlayColor);
		}
			
		// Producibility is tested before inputs, so a recipe failing both shows the
		// validation-failed colors.
		if (!m_producer.IsProducible(recipe))
		{
			return new Pair<Color, Color>(ValidationFailedBackgroundColor, ValidationFailedOverlayColor);
		}
        if (!m_producer.HasInputs(recipe))
        {
			return new Pair<Color, Color>(MissingMaterialsBackgroundColor, MissingMaterialsOverlayColor);
        }

        return new Pair<Color, Color>(NormalBackgroundColor, NormalOverlayColor);
    }

    public void WriteInfo(Recipe recipe, RichTextWriter result)
    {
		if (m_producer != null)
		{
		    // Refreshes the shared snapshot that every section writer below reads.
		    m_producer.GetRecipeInfo(recipe, m_availabilityInfo);
		    
		    WriteRecipeInfo(result);
		    WriteOutputItemStats(result);
		    WriteRecipeInputs(result);

		    // The module list appears only when the drillship cannot produce the recipe.
		    if (!m_availabilityInfo.IsDrillshipProducible)
		    {
			    WriteRequiredModules(result);
		    }

		    if (m_availabilityInfo.RequiresUpgrades)
		    {
			    WriteRequiredUpgrades(result);
		    }
		}
    }

    void WriteRecipeInfo(RichTextWriter result)
    {
	    var recipe = m_availabilityInfo.Recipe;
	    
	    result.CurrentStyle = "Title";
	    // A single-unit output uses TitleFormat; larger amounts use TitleFormatAmount with the
	    // count.
	    result.Text.ConcatFormat(recipe.Output.Amount == 1 ? Texts.TitleFormat : Texts.TitleFormatAmount, recipe.Output.Item.Name, recipe.Output.Amount);
	    result.Text.AppendLine();

	    result.AppendString("Text", recipe.Output.Item.Description);
	    result.Text.AppendLine();
    }

    void WriteOutputItemStats(RichTextWriter result)
    {
	    // Adds one blank line before the first visible stat only; stats without a property or with
	    // an internal property are skipped, so no visible stats means no blank line.
	    bool first = true;
	    
	    foreach (var item in m_availabilityInfo.OutputStats)
	    {
		    if (item.Property != null && !item.Property.IsInternal)
		    {
			    if (first)
			    {
				    result.Text.AppendLine();
				    first = false;
			    }
			    
			    result.Text.ConcatFormat(Texts.StatFormat, item.Property.Name, item.Subformat);
			    result.Text.AppendLine();
		    }
	    }
    }

    void WriteRecipeInputs(RichTextWriter result)
    {
	    if (m_availabilityInfo.Inputs.Count > 0)
	    {
		    result.Text.AppendLine();
	    }

	    foreach (var input in m_availabilityInfo.Inputs)
	    {
		    bool enoughMaterial = input.AmountAvailable >= input.AmountRequired;
		    result.CurrentStyle = enoughMaterial ? "Text" : "TextError";
		    result.Text.ConcatFormat(Texts.InputFormat.Text, input.AmountRequired, input.Item.Name);

		    // The available amount is shown when the input is short, or always for items carrying
		    // the ProducerAlwaysAmount stat.
		    if (!enoughMaterial || input.Item.Stats.Contains(
			        RuntimeAssetCache<CommonStats>.Instance.ProducerAlwaysAmount))
		    {
			    result.CurrentStyle = "Text";
			    result.Text.ConcatFormat(Texts.InputAvailableFormat.Text, input.AmountAvailable);
		    }

		    result.Text.AppendLine();
	    }
    }

    void WriteRequiredModules(RichTextWriter result)
    {
	    result.Text.AppendLine();
	    
	    if (m_availabilityInfo.HasActiveModule)
	    {
		    result.AppendString("Subtitle", Texts.ActiveModule);
	    }
	    else
	    {
		    result.AppendString("SubtitleError", Texts.NoActiveModule);
	    }

	    result.Text.AppendLine();
	    
	    // When some module is active, the other modules are drawn as inactive; when none is
	    // active, they are drawn as errors.
	    string moduleStyle = m_availabilityInfo.HasActiveModule ? "TextInactive" : "TextError";
	    
	    foreach (var module in m_availabilityInfo.CompatibleModules)
	    {
		    string moduleName = module.Module.Name;

		    if (module.Active)
		    {
			    result.AppendString("Text", moduleName);
			    result.Text.Append(Texts.Active);
		    }
		    else if (module.Installed)
		    {
			    result.AppendString(moduleStyle, moduleName);
			    result.Text.Append(Texts.Inactive);
		    }
		    else
		    {
			    result.AppendString(moduleStyle, moduleName);
		    }

		    result.Text.AppendLine();
	    }
    }

    void WriteRequiredUpgrades(RichTextWriter result)
    {
	    result.Text.AppendLine();
	    
	    // The heading style depends on the snapshot's combined flag, while each line uses its own
	    // Installed state.
	    if (m_availabilityInfo.HasUpgradesInstalled)
	    {
		    result.AppendString("Subtitle", Texts.RequiredUpgrades);
	    }
	    else
	    {
		    result.AppendString("SubtitleError", Texts.RequiredUpgradesMissing);
	    }

	    result.Text.AppendLine();
	    
	    foreach (var entry in m_availabilityInfo.RequiredUpgrades)
	    {
		    if (entry.Installed)
		    {
			    result.AppendString("Text", entry.Upgrade.Name);
			    result.Text.Append(Texts.Installed);
		    }
		    else
		    {
			    result.AppendString("TextError", entry.Upgrade.Name);
			    result.Text.Append(Texts.Missing);
		    }

		    result.Text.AppendLine();
	    }
    }
}
