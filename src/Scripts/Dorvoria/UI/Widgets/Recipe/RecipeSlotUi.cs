/*
 * A recipe slot that shows the recipe's output icon, colours, quest marker, output amount and
 * tooltip. It refreshes on enable, on SetData and every frame. Every visual step reads from
 * FactoryUi and is skipped entirely when none is assigned. AddSlot scales each request by
 * FactoryUi.GetModifier before queuing it.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RecipeSlotUi : ItemElement<Recipe>, IHelpProvider
{
	public Image Icon;
	public Image Overlay;
	public string AmountTextFormat = "{0}";
	public TMP_Text AmountText;
	public TooltipText Tooltip;
	public RichTextStyles Styles;
	public GameObject QuestMarker;
	public FactoryUi FactoryUi;
	public CanvasGroup Group;

	public Recipe Recipe => m_recipe;

	public Sprite ItemIcon
	{
		get => Icon != null ? Icon.sprite : null;
		set
		{
			if (Icon != null)
			{
				Icon.sprite = value;
				Icon.enabled = value != null;
                Icon.DisableSpriteOptimizations();
            }
        }
	}

	public Color BackgroundColor
	{
		get => Overlay != null ? Overlay.color : Color.black;
		set
		{
			if (Overlay != null)
			{
				Overlay.color = value;
			}
		}
	}

	public Color ItemColor
	{
		get => Icon != null ? Icon.color : Color.black;
		set
		{
			if (Icon != null)
			{
				Icon.color = value;
                Icon.DisableSpriteOptimizations();
            }
		}
	}

	private Recipe m_recipe;
	/// <summary>
	/// Shared by all slots, so the StringBuilder returned by CreateTooltip is overwritten by the
	/// next call from any slot and must be used at once.
	/// </summary>
	private static RichTextWriter m_writer = new RichTextWriter(256);

	string IHelpProvider.HelpCommand => Recipe != null ? Recipe.Output.Item.HelpPageId : null;

    string IHelpProvider.HelpTitle => Recipe != null ? Recipe.Output.Item.Name : null;

    private void OnEnable()
    {
		RefreshSlot();
	}

	private void OnDisable()
	{
		if (Tooltip != null)
		{
			Tooltip.HideTooltip();
		}
	}

	private void Update()
	{
		RefreshTooltip();
        RefreshSlot();
	}

	public override void SetData(in Recipe data)
	{
		m_recipe = data;
		RefreshTooltip();
        RefreshSlot();
    }

	public void ActivateSlot()
	{
		AddSlot(1);
	}

	public void ReduceSlot()
	{
		AddSlot(-1);
	}

	public void AddSlot(int amount)
	{
		if (FactoryUi != null && Recipe != null)
		{
			// For example, a modifier of 5 turns ReduceSlot's -1 into -5.
			int modifier = FactoryUi.GetModifier();
			FactoryUi.AddRecipe(Recipe, amount * modifier);
		}
	}

	private void RefreshSlot()
	{
		if (FactoryUi != null)
		{
			ItemIcon = Recipe?.GetIcon();
			
			// Item1 colours the background overlay and Item2 tints the icon.
			var colors = FactoryUi.GetColor(Recipe);
			BackgroundColor = colors.Item1;
			ItemColor = colors.Item2;

			if (QuestMarker != null)
			{
				QuestMarker.SetActive(Recipe != null && QuestHudHelper.IsHighligted(Recipe.Output.Item, TaskFlags.Produce));
			}

			if (AmountText != null)
			{
				// The amount only appears for outputs other than one, such as "3" for a recipe
				// that makes 3.
				if (Recipe != null && Recipe.Output.Amount != 1)
				{
					AmountText.SetTextFormat(AmountTextFormat, Recipe.Output.Amount);
					AmountText.enabled = true;
				}
				else
				{
					AmountText.enabled = false;
				}
			}

			if (Group != null)
			{
				// The group blocks input when there is no recipe or the recipe cannot be queued.
				Group.interactable = Recipe != null && FactoryUi.IsQueueable(Recipe);
			}
		}
	}
	
	private StringBuilder CreateTooltip()
	{
		m_writer.Text.Clear();
		m_writer.Styles = Styles.Styles;
		if (Recipe != null)
		{
			FactoryUi.WriteInfo(Recipe, m_writer);
		}
		m_writer.CloseTags();

		return m_writer.Text;
	}

	private void RefreshTooltip()
	{
		// The text is rebuilt only while the tooltip is shown, so hidden tooltips cost no text
		// work.
		if (Tooltip != null && Tooltip.IsActive)
		{
			Tooltip.SetText(CreateTooltip());
		}
	}
}
