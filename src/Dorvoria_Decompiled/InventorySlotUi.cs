/*
 * Draws one inventory slot: icon, stack amount, a fill bar from the item's primary stat, the empty
 * image, a quest marker and a lazily built tooltip. It also accepts drops from dragged slots.
 * SetData stores the owning view and index and redraws only when the item differs. Locked
 * suppresses redraws while the slot is being dragged, and unlocking redraws it. SetPredictedItem
 * lets TryGetSlot report a predicted item for a short window, until new data arrives or the slot
 * is disabled.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class InventorySlotUi : ItemElement<InventorySlotUiData>, IDropHandler, IEventSystemHandler, IHelpProvider
{
	/// <summary>
	/// Length in seconds of the window during which TryGetSlot returns the predicted item.
	/// </summary>
	private const float m_predictionDuration = 0.4f;

	[FormerlySerializedAs("Item")]
	[NotNull]
	[SerializeField]
	private CanvasGroup m_group;

	[FormerlySerializedAs("Icon")]
	[NotNull]
	[SerializeField]
	private Image m_icon;

	[FormerlySerializedAs("Amount")]
	[SerializeField]
	private TextMeshProUGUI m_amountText;

	[FormerlySerializedAs("Bar")]
	[SerializeField]
	private Image m_bar;

	[FormerlySerializedAs("Tooltip")]
	[SerializeField]
	private TooltipTextLazy m_tooltip;

	[FormerlySerializedAs("Styles")]
	[NotNull]
	[SerializeField]
	private RichTextStyles m_styles;

	[SerializeField]
	[Tooltip("Image used for empty slots")]
	private Image m_empty;

	[SerializeField]
	[Tooltip("Marks item required for active quest")]
	private GameObject m_questMarker;

	private InventoryItem m_slot;

	private IInventoryView m_view;

	private int m_viewSlotIndex;

	private bool m_locked;

	private string m_helpPage;

	private string m_helpTitle;

	private float m_predictionExpireTime;

	private InventoryItem m_predictedItem;

	/// <summary>
	/// The slot's item is pointed at this set after SetStats loads the incoming item's stats into
	/// it.
	/// </summary>
	private PropertySet m_slotStats = new PropertySet(0);

	public IInventoryView Inventory => m_view;

	public int SlotIndex => m_viewSlotIndex;

	public CanvasGroup Group => m_group;

	public bool Locked
	{
		get
		{
			return m_locked;
		}
		set
		{
			m_locked = value;
			// Only unlocking redraws, which catches up on changes that UpdateUi skipped while the
			// slot was locked.
			if (!m_locked)
			{
				UpdateUi();
			}
		}
	}

	string IHelpProvider.HelpCommand => m_helpPage;

	string IHelpProvider.HelpTitle => m_helpTitle;

	private void Awake()
	{
		if (m_tooltip != null)
		{
			m_tooltip.SetHandler(WriteTooltip);
		}
	}

	private void OnDisable()
	{
		if (m_tooltip != null)
		{
			m_tooltip.HideTooltip();
		}
		// Disabling cancels any prediction and any lock, so a re-enabled slot shows its real data.
		m_predictionExpireTime = 0f;
		m_locked = false;
	}

	public override void SetData(in InventorySlotUiData data)
	{
		// Any new data cancels a pending prediction, even when the item is unchanged.
		m_predictionExpireTime = 0f;
		m_view = data.View;
		m_viewSlotIndex = data.SlotIndex;
		if (!m_slot.Equals(data.Item))
		{
			m_slot = data.Item;
			m_slotStats.SetStats(data.Item.Stats);
			m_slot.Stats = m_slotStats;
			UpdateUi();
		}
		else
		{
			// When the item is unchanged, only the quest marker is re-evaluated.
			m_questMarker.SetActive(QuestHudHelper.IsHighligted(m_slot.Item, Inventory?.Inventory));
		}
	}

	public bool TryGetSlot(out InventoryItem slot)
	{
		// Returns the predicted item while Time.time is before the expiry. A prediction set at
		// t=10.0 is reported until t=10.4.
		slot = ((!(Time.time < m_predictionExpireTime)) ? m_slot : m_predictedItem);
		return slot.Item != null;
	}

	public void SetAmountText(int amount)
	{
		if (m_amountText != null)
		{
			// Amounts of 1 or less show no text. UpdateUi passes -1 for empty slots to blank the
			// text.
			if (amount > 1)
			{
				m_amountText.SetTextValue(Format.Multiples(amount));
			}
			else
			{
				m_amountText.SetTextValue(string.Empty);
			}
		}
	}

	private void UpdateUi()
	{
		if (m_locked)
		{
			return;
		}
		// A zero amount counts as empty, even with an item set.
		bool hasItem = m_slot.Item != null && m_slot.Amount > 0;
		m_group.interactable = hasItem;
		m_icon.sprite = (hasItem ? m_slot.Item.Icon : null);
		m_icon.enabled = hasItem;
		m_icon.DisableSpriteOptimizations();
		m_helpPage = (hasItem ? m_slot.Item.HelpPageId : null);
		m_helpTitle = (hasItem ? m_slot.Item.Name : null);
		m_questMarker.SetActive(QuestHudHelper.IsHighligted(m_slot.Item, Inventory?.Inventory));
		if (m_empty != null)
		{
			m_empty.enabled = !hasItem;
		}
		SetAmountText(hasItem ? m_slot.Amount : (-1));
		if (m_bar != null)
		{
			// The fill comes from the primary stat as a float, with 1 as the default. The bar is
			// hidden when full, scaled horizontally by the fill, and coloured by blending red to
			// green in linear space and converting back to gamma. For example, 0.5 gives the
			// midpoint colour.
			float fill = (hasItem ? m_slot.GetPrimaryStat().PropertyValue.GetValueOrDefault(PropertyType.Float, 1f) : 1f);
			m_bar.gameObject.SetActive(fill < 1f);
			m_bar.transform.SetScaleX(fill);
			m_bar.color = Color.Lerp(Color.red.linear, Color.green.linear, fill).gamma;
		}
		if (m_tooltip != null)
		{
			// Marks the tooltip for rebuilding through WriteTooltip rather than writing its text
			// here.
			m_tooltip.SetDirty();
		}
	}

	private void WriteTooltip(StringBuilder result)
	{
		if (m_slot.Item != null && m_slot.Amount > 0)
		{
			m_slot.Item.FormatTooltip(result, m_styles.Styles, m_slot.Amount, m_slot.Stats);
		}
	}

	public void SetPredictedItem(InventoryItem predictedItem)
	{
		m_predictedItem = predictedItem;
		m_predictionExpireTime = Time.time + m_predictionDuration;
	}

	void IDropHandler.OnDrop(PointerEventData eventData)
	{
		// Only drags started from an active InventorySlotUiInteraction count. The source moves its
		// DragItem into this slot's view at this slot's index.
		if (eventData.pointerDrag.TryGetComponent<InventorySlotUiInteraction>(out var dragged) && dragged.isActiveAndEnabled)
		{
			dragged.Slot.TransferTo(Inventory, SlotIndex, dragged.DragItem);
		}
	}
}
