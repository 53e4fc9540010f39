/*
 * Keeps each slot of a dispenser stocked with the item its slot-source panel asks for, drawing
 * from the connected cargo and sending items back when the request changes. On the server, Update
 * compares every slot with the panel each frame. A mismatched item is unloaded into cargo first; a
 * later pass loads a new stack once the toggle animation has stopped. Slot states are packed two
 * bits per slot into one UInt64 for clients, which drive the toggles from them. Pickup moves a
 * slot's item into the user's inventory. Removal pushes items out first, and save, load and
 * post-load restore items and then animations.
 */
using UnityEngine;
using UnityEngine.Networking;
using Rock.Logic.Networking;
using System.Collections.Generic;

/// <summary>
/// Dispenser can give items to player
/// </summary>
public class Dispenser : NetworkBehaviour, IRemoveCondition, IPersistentBehaviour<Dispenser.Data>, IPersistentBehaviourPostLoad
{
    /// <summary>
    /// Saved form of the dispenser: one entry per slot, filled from and read back into m_slots by
    /// position.
    /// </summary>
    public class Data : DataComponent
    {
        public DataInventorySlot[] Slots;
    }

    /// <summary>
    /// The numeric values 0 to 3 are sent over the network in two bits, so reordering or adding
    /// members changes the wire format.
    /// </summary>
    public enum State
    {
        Empty,
        Load,
        Unload,
        Missing
    }

    /// <summary>
    /// Only Animation is set in the inspector; Item and State exist at runtime and are rebuilt by
    /// Load or by the server loop.
    /// </summary>
    [System.Serializable]
    public struct Element
    {
        [NotNull]
        public ToggleAnimation Animation;
        [System.NonSerialized]
        public InventoryItem Item;
        [System.NonSerialized]
        public State State;
    }

    [NotNull]
    [UnityEngine.SerializeField] private ItemDisplayPanelInventory m_slotSource = null;
    [NotNull]
    [UnityEngine.SerializeField] private OnlineCargoConnector m_connector = null;
    [NotNull]
    [UnityEngine.SerializeField]
    [Tooltip("Notification displayed to player when object cannot be deconstructed")]
    private HudNotification m_deconstructNotification = null;

    [DisplayPlay]
    protected IEnumerable<string> DebugItems
    {
        get { return m_slots.Select(s => s.Item.ToString()); }
    }

    [Tooltip("One element per slot")]
    [UnityEngine.SerializeField] Element[] m_slots = EmptyArray<Element>.Value;

    [SerializeField]
    private UnityEngine.Events.UnityEvent m_pickupEvent;

    public ArrayReader<Dispenser.Element> Slots => m_slots;

    // Gets inventory ItemDisplayPanel to show whats inside.
    public ItemDisplayPanelInventory SlotSource => m_slotSource;

    /// <summary>
    /// Snaps every toggle straight to its end state without a transition.
    /// </summary>
    private void OnEnable()
    {
        SetAnimationState();
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        SmallBitFieldBuffer bits = new SmallBitFieldBuffer();
        for(int i = 0; i < m_slots.Length; i++)
        {
            Element element = m_slots[i];

            // Every slot is written on each call and initialState is ignored, so clients always
            // receive the full state; one UInt64 at two bits per slot has room for 32 slots.
            bits.WriteChecked((int)element.State, 2); // 4 possible states, so 2 bits
        }

        writer.WritePackedUInt64(bits.BitField.Bits);

        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        SmallBitFieldBuffer bits = new SmallBitFieldBuffer(reader.ReadPackedUInt64());

        for(int i = 0; i < m_slots.Length; i++)
        {
            ref Element element = ref m_slots[i];

            // Reads back in the same order OnSerialize wrote, one two-bit value per slot.
            element.State = (State)bits.Read(2); // Read next 2 bits, possible values 0, 1, 2, 3

            bool toggleValue = element.State == State.Load;
            // The first sync snaps the toggle so late joiners see no animation; later syncs
            // animate, and only Load counts as open.
            if (initialState)
            {
                element.Animation.SetState(toggleValue);
            }
            else
            {
                element.Animation.TransitionTo(toggleValue);
            }
        }
    }

    private void Update()
    {
        if (UnityEngine.Networking.NetworkServer.active)
            UpdateSlots();
    }

    // should be called on server
    void UpdateSlots()
    {
        // Without a cargo connection, slots keep whatever they hold.
        if (m_connector.OnlineCargo != null)
        {
            for (int i = 0; i < m_slots.Length; ++i)
            {
                // A panel slot that does not exist gives null, which asks for the slot to be
                // emptied.
                ItemDefinition targetItem = m_slotSource.TryGetSlot(i, out var slot) ? slot.Item : null;

                LoadSlot(ref m_slots[i], targetItem);
            }
        }
    }

    // Handle loading of new items
    private void LoadSlot(ref Element slot, ItemDefinition targetItem)
    {
        // Nothing changes while the toggle is animating, so one transition finishes before the
        // next starts.
        if (slot.Item.Item != targetItem && !slot.Animation.IsAnimating)
        {
            // Switching items takes at least two passes: this one unloads, and once the closing
            // animation ends, the empty slot loads.
            if (slot.Item.IsValid)
            { // Item in the slot has to be unloaded
                MoveTo(ref slot, m_connector.OnlineCargo, State.Unload);
            }
            else if (targetItem != null)
            { // slot is empty but user wants to put something in
                PropertySet stats = PropertySetReader.GetInternalSet(slot.Item.Stats) ?? new PropertySet();

                // Remove reports how many units it actually took, up to GetLoadAmount; the same
                // stats object is then stored in the new item.
                int loadedAmount = m_connector.OnlineCargo.Remove(gameObject, targetItem, GetLoadAmount(targetItem), 0, stats);
                if (loadedAmount > 0)
                {
                    slot.Item = new InventoryItem(targetItem, loadedAmount, stats);
                    slot.State = State.Load;
                    slot.Animation.TransitionTo(true);
                    SetDirtyBit(uint.MaxValue);
                }
                else if (slot.State != State.Missing)
                {
                    slot.State = State.Missing;
                    SetDirtyBit(uint.MaxValue);
                }
            }
        }
    }

    // Can be overriden, used only on Load (player cannot get unloaded items by now)
    protected virtual int GetLoadAmount(ItemDefinition item)
    {
        return item.MaxStack;
    }

    public State GetState(int slotIndex, out bool hasFinished)
    {
        Element element = m_slots.At(slotIndex);

        hasFinished = !element.Animation.IsAnimating;

        return element.State;
    }

    public bool IsPickable(int slotIndex)
    {
        // The item can be taken only when it is loaded and its opening animation has stopped.
        return GetState(slotIndex, out var hasFinished) == State.Load && hasFinished;
    }

    public bool IsVisible(int slotIndex)
    {
        State state = GetState(slotIndex, out var hasFinished);

        // An unloading item stays visible until its closing animation ends; a picked-up item
        // (Empty) disappears at once.
        return state == State.Load || (state == State.Unload && !hasFinished);
    }

    /// <summary>
    /// The slot is cleared only if the target accepts the whole batch; on refusal the slot, its
    /// state and the dirty bit stay untouched and false is returned.
    /// </summary>
    private bool MoveTo(ref Element slot, InventoryBase target, State state, int hintTargetSlot = 0)
    {
        if (target.AddBatch(gameObject, slot.Item.Item, slot.Item.Stats, slot.Item.Amount, hintTargetSlot))
        {
            slot.Item = new InventoryItem();
            slot.State = state;
            slot.Animation.TransitionTo(false);
            SetDirtyBit(uint.MaxValue);
            return true;
        }

        return false;
    }

    public void OnCmdPickup(int slotIndex, GameObject user)
    {
        // Out-of-range indexes and users without an InventoryBase are ignored.
        if (slotIndex >= 0 && slotIndex < m_slots.Length)
        {
            if (user.TryGetComponent(out InventoryBase target))
                MoveTo(ref m_slots[slotIndex], target, State.Empty);
        }
    }

    public void OnRpcPickup(int slotIndex)
    {
        m_pickupEvent?.Invoke();
    }

    // Refresh animation state on all slots
    private void SetAnimationState()
    {
        for(int i = 0; i < m_slots.Length; ++i)
        {
            ItemDefinition targetItem = m_slotSource.TryGetSlot(i, out var slot) ? slot.Item : null;

            ref var element = ref m_slots[i];

            // Open only when a loaded item matches what the panel currently asks for.
            element.Animation.SetState(element.Item.Item != null && element.Item.Item == targetItem);
            SetDirtyBit(uint.MaxValue);
        }
    }

    /// <summary>
    /// Empties every occupied slot, trying cargo first and then the player's Inventory. At the
    /// first slot neither accepts, it reports the notification and refuses; slots emptied before
    /// that stay emptied.
    /// </summary>
    bool IRemoveCondition.Evaluate(GameObject player, out string errorNotificationId)
    {
        // try cache user's inventory, we need to do it lazily
        Inventory cachedInventory = null;

        for(int i = 0; i < m_slots.Length; ++i)
        {
            ref Element slot = ref m_slots[i];
            if (slot.Item.IsValid)
            { // never destroy valid Items
                if((m_connector.OnlineCargo == null || !MoveTo(ref slot, m_connector.OnlineCargo, State.Unload)) &&
                    (!player.TryCacheComponentSafe(ref cachedInventory) || !MoveTo(ref slot, cachedInventory, State.Unload)))
                {
                    errorNotificationId = m_deconstructNotification.name;
                    return false;
                }
            }
        }

        errorNotificationId = null;
        return true;
    }

    void IPersistentBehaviourBase<Data>.Save(Data data)
    {
        // Stores each slot's item, including empty ones, so positions line up with m_slots on
        // load.
        data.Slots = new DataInventorySlot[m_slots.Length];
        for (int i = 0; i < m_slots.Length; i++)
        {
            data.Slots[i] = m_slots[i].Item;
        }
    }

    void IPersistentBehaviour<Data>.Load(Data data)
    {
        for(int i = 0; i < m_slots.Length; ++i)
        {
            ref Element element = ref m_slots[i];

            // State comes only from whether the item is valid, so a saved Missing or Unload slot
            // reloads as Empty; animations wait for PostLoad.
            element.Item = data.Slots.At(i);
            element.State = element.Item.IsValid ? State.Load : State.Empty;
        }
    }

    void IPersistentBehaviourPostLoad.PostLoad()
    {
        SetAnimationState();
    }
}
