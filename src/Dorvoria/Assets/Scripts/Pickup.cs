/*
 * Holds a stack of one item definition and an amount that a picker can move into their inventory.
 * Every state change goes through SetItem, which also toggles the visuals and marks the object
 * dirty for network sync. OnSerialize always writes the full state, amount first and then
 * definition, and OnDeserialize reads back in that same order. Persistence maps the item to Ore
 * and the amount to Yield.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Serialization;

/// <summary>
/// Behaviour that allows picking up items
/// </summary>
public class Pickup : Pickable, IPersistentBehaviour<DataOreDepositLocation>
{
	[NotNull] 
	[SerializeField, FormerlySerializedAs("m_ore")]
	private ItemDefinition m_item;

	[SerializeField] 
	private int m_itemAmount = 1;

	[NotNull] 
	[SerializeField]
	private GameObject m_visuals;

	public ItemDefinition Item => this.m_item;
	public int ItemAmount => this.m_itemAmount;

	private void OnEnable()
	{
		// An empty stack runs through SetItem so its visuals are hidden and its state is synced.
		if (this.m_itemAmount == 0) {
			SetItem(this.m_item, 0);
		}
	}

	public override bool OnSerialize(NetworkWriter writer, bool initialState)
	{
		// The write order here must match the read order in OnDeserialize.
		writer.WritePackedUInt32((uint) this.m_itemAmount);
		NetworkReaderWriterExtensions.SerializeDefinition(writer, this.m_item);
		return true;
	}
	
	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		int itemAmount = (int) reader.ReadPackedUInt32();
		var itemType = (ItemDefinition) NetworkReaderWriterExtensions.DeserializeDefinition(reader);
		this.SetItem(itemType, itemAmount);
	}

	protected override bool CanBePickedUp(GameObject picker)
	{
		// After a successful pickup SetItem sets the amount to 0, so a second use fails this
		// condition.
		return m_itemAmount > 0;
	}

	protected override void ServerPickup(GameObject picker)
	{
		int pickedUp = 0;
		// The stack is cleared only when the picker has an InventoryBase and AddBatch returns
		// true. Otherwise pickedUp stays 0 and the stack is left unchanged.
		if (picker.TryGetComponent(out InventoryBase inventory) &&
			inventory.AddBatch(this.gameObject, this.m_item, PropertySetReader.EmptySet,
				this.m_itemAmount)) {
			pickedUp = m_itemAmount;
			SetItem(m_item, 0);
		}

		// When nothing was taken, Full is added to the flags, and the event is still sent with an
		// amount of 0.
		MiningFlags flags = pickedUp > 0 ? MiningFlags.Player : MiningFlags.Full | MiningFlags.Player;
		MiningEvent.SendRpc(picker.GetComponent<NetworkIdentity>(), m_item, pickedUp, picker.transform.position,
			flags);
	}
    
	protected void SetItem(ItemDefinition item, int itemAmount)
	{
		this.m_item = item;
		this.m_itemAmount = itemAmount;
		this.m_visuals.SetActive(this.m_itemAmount > 0);
		// Marking every bit dirty makes OnSerialize send the whole state again.
		SetDirtyBit(0xFFFFFFFF);
	}
	
	void IPersistentBehaviourBase<DataOreDepositLocation>.Save(DataOreDepositLocation data)
	{
		data.Ore = this.m_item;
		data.Yield = this.m_itemAmount;
	}

	void IPersistentBehaviour<DataOreDepositLocation>.Load(DataOreDepositLocation data)
	{
		// Yield is rounded to the nearest int, so 2.6 becomes 3.
		this.SetItem(data.Ore, Mathf.RoundToInt(data.Yield));
	}
}
