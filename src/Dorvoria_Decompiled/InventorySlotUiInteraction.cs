/*
 * Turns pointer and submit input on a slot into inventory actions. A drag picks up the slot's
 * item, clamped by the modifier keys. It moves this object to follow the pointer and locks the
 * source slot. The drop target reads Slot and DragItem, then OnEndDrag resets everything. A click
 * or submit moves the item to the other open tab when an InventoryControlUi offers one. Otherwise
 * it adds a tool to the player's toolbar or removes it. Amounts use one convention throughout: a
 * positive value is a plain count, and a negative value means that many full stacks.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class InventorySlotUiInteraction : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerClickHandler, ISubmitHandler
{
	/// <summary>
	/// Negative amounts are resolved as MaxStack times the negated value, so -1 means one full
	/// stack.
	/// </summary>
	public const int OneStackAmount = -1;

	public const int ShiftAmount = 1;

	public const int CtrlAmount = 5;

	[NotNull]
	[SerializeField]
	private InventorySlotUi m_slot;

	[SerializeField]
	private UiLayerSwitch m_layerSwitch;

	[SerializeField]
	private InventoryClearToolbarConfirmUi m_clearToolbarConfirm;

	private Vector2 m_offset;

	private Transform m_originalParent;

	private InventoryItem m_dragItem;

	private ToolbarInput m_toolInput;

	public InventorySlotUi Slot => m_slot;

	public InventoryItem DragItem => m_dragItem;

	[Validate("InventoryControlUi is expected to be in parent hierarchy when there's UiContext")]
	protected bool ValidateHasInventoryControlUi
	{
		get
		{
			// Validation fails only when the slot has a UiContext above it but no
			// InventoryControlUi. It passes when there is no slot.
			if (m_slot == null || m_slot.GetComponentInParent<InventoryControlUi>(includeInactive: true) != null || m_slot.GetComponentInParent<UiContext>(includeInactive: true) == null)
			{
				return true;
			}
			return false;
		}
	}

	private void Reset()
	{
		m_slot = GetComponentInParent<InventorySlotUi>();
		TryGetComponent<UiLayerSwitch>(out m_layerSwitch);
	}

	private void Awake()
	{
		// Records the layout parent so ResetDrag can return this object after a drag has moved it
		// under the UiScreen.
		m_originalParent = base.transform.parent;
	}

	private void OnEnable()
	{
		ResetDrag();
	}

	private void OnDisable()
	{
		RestoreLayers();
		ToolbarUi.Overlay = null;
	}

	public void ShowToolbar()
	{
		if (m_layerSwitch != null)
		{
			m_layerSwitch.enabled = true;
		}
	}

	public void ShowToolbarBriefly()
	{
		ShowToolbar();
		StartCoroutine(RestoreLayersSoon());
	}

	private IEnumerator RestoreLayersSoon()
	{
		// Waits on Yield.WaitForSecondAndHalf and then hides the toolbar layer again.
		yield return Yield.WaitForSecondAndHalf;
		RestoreLayers();
	}

	private void RestoreLayers()
	{
		if (m_layerSwitch != null)
		{
			m_layerSwitch.enabled = false;
		}
	}

	void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
	{
		if (m_slot.TryGetSlot(out m_dragItem))
		{
			int amountByPressedKey = GetAmountByPressedKey();
			if (amountByPressedKey < 0)
			{
				// No modifier gives -1, which becomes MaxStack, for example 20. Shift gives 1,
				// Ctrl gives 5, and both give int.MaxValue, which the Min below turns into the
				// whole slot.
				amountByPressedKey = m_dragItem.Item.MaxStack * -amountByPressedKey;
			}
			m_dragItem.Amount = Mathf.Min(m_dragItem.Amount, amountByPressedKey);
			// Moves this object under the UiScreen's transform, at the pointer position, so it can
			// follow the pointer outside the slot's layout.
			base.transform.SetParent(GetComponentInParent<UiScreen>().transform);
			base.transform.position = eventData.position;
			m_slot.SetAmountText(m_dragItem.Amount);
			// The slot stops blocking raycasts so the drop can reach the slot under the pointer.
			// Locking keeps UpdateUi from overwriting the dragged amount shown here.
			m_slot.Group.blocksRaycasts = false;
			m_slot.Locked = true;
			ShowToolbar();
			// Non-tool items put an error overlay on the toolbar for the duration of the drag.
			ToolbarUi.Overlay = GetToolbarError();
		}
	}

	void IDragHandler.OnDrag(PointerEventData eventData)
	{
		// Keeps the grab point that OnPointerDown recorded.
		base.transform.position = eventData.position - m_offset;
	}

	void IEndDragHandler.OnEndDrag(PointerEventData eventData)
	{
		// Unity's event system delivers the target's OnDrop before OnEndDrag, so DragItem is still
		// set when the drop is handled. It is cleared only here.
		ResetDrag();
		StartCoroutine(RestoreLayersSoon());
	}

	void ISubmitHandler.OnSubmit(BaseEventData eventData)
	{
		// Submit acts like a plain click: one full stack, and never removal from the toolbar.
		PerformAction(-1, removeFromToolbar: false);
	}

	private void ResetDrag()
	{
		m_dragItem = default(InventoryItem);
		m_slot.Locked = false;
		m_slot.Group.blocksRaycasts = true;
		base.transform.SetParent(m_originalParent);
		base.transform.position = m_originalParent.position;
		ToolbarUi.Overlay = null;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		m_offset = eventData.position - new Vector2(base.transform.position.x, base.transform.position.y);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// A left click takes its amount from the modifier keys. Any other button moves a single
		// item, and the right button also means remove from the toolbar.
		PerformAction((eventData.button != PointerEventData.InputButton.Left) ? 1 : GetAmountByPressedKey(), eventData.button == PointerEventData.InputButton.Right);
	}

	public void PerformAction(int amount, bool removeFromToolbar)
	{
		if (m_slot.gameObject.TryGetComponentInParent<InventoryControlUi>(out var controlUi) && controlUi.TryGetOtherTab(out var other) && m_slot.TryGetSlot(out var slot))
		{
			if (amount < 0)
			{
				amount = slot.Item.MaxStack * -amount;
			}
			slot.Amount = Mathf.Min(slot.Amount, amount);
			// Passes -1 as the target index instead of a specific slot in the other tab.
			m_slot.TransferTo(other, -1, slot);
		}
		else
		{
			// Without another tab, only tool items matter, and only when the local player has a
			// ToolbarInput.
			if (!m_slot.TryGetSlot(out var toolSlot) || !(toolSlot.Item is ToolItemDefinition toolItemDefinition) || !Player.Local.TryCacheComponentSafe(ref m_toolInput))
			{
				return;
			}
			int toolbarIndex = m_toolInput.Config.Slots.IndexOf(toolItemDefinition);
			// Removal clears the tool's toolbar slot if it is there. Otherwise it opens the
			// clear-toolbar confirmation when one is assigned.
			if (removeFromToolbar)
			{
				if (toolbarIndex >= 0)
				{
					m_toolInput.Config.SetSlot(toolbarIndex, null);
					ShowToolbarBriefly();
				}
				else if (m_clearToolbarConfirm != null)
				{
					m_clearToolbarConfirm.Activate(this, m_toolInput.Config);
				}
			}
			else if (toolbarIndex < 0)
			{
				ToolbarConfig config = m_toolInput.Config;
				// The target is the active toolbar slot when there is one, else the first empty
				// slot, else the last slot. For example, [A, null, B] uses index 1 and a full [A,
				// B, C] uses index 2.
				if (controlUi != null && controlUi.ActiveToolbarSlot >= 0)
				{
					config.SetSlot(controlUi.ActiveToolbarSlot, toolItemDefinition);
				}
				else
				{
					int emptyIndex = config.Slots.IndexOf(null);
					config.SetSlot((emptyIndex < 0) ? (config.Slots.Count - 1) : emptyIndex, toolItemDefinition);
				}
				ShowToolbarBriefly();
			}
		}
	}

	private static int GetAmountByPressedKey()
	{
		bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
		bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
		if (shift && ctrl)
		{
			return int.MaxValue;
		}
		if (shift)
		{
			return 1;
		}
		if (ctrl)
		{
			return 5;
		}
		return -1;
	}

	private ToolbarOverlayData GetToolbarError()
	{
		// Only non-tool items get an overlay. A ToolbarOverlayData stored in the item's stat wins.
		// Otherwise the first prefab's type chooses the module, subpart or generic error.
		if (m_slot.TryGetSlot(out var slot) && slot.Item != null && !slot.Item.TryCast<ItemDefinition, ToolItemDefinition>(out var _))
		{
			ItemStat itemStat = CommonStats.GetItemStat("ToolbarError");
			if (slot.Item.Stats.TryGet(itemStat, out var storage) && storage.ObjectValue is ToolbarOverlayData result)
			{
				return result;
			}
			if (itemStat is ToolbarErrorStat toolbarErrorStat)
			{
				if (slot.Item.Prefabs.At(0) is GridModule)
				{
					return toolbarErrorStat.ModuleError;
				}
				if (slot.Item.Prefabs.At(0) is Subpart)
				{
					return toolbarErrorStat.SubpartError;
				}
				return toolbarErrorStat.GenericError;
			}
		}
		return null;
	}
}
