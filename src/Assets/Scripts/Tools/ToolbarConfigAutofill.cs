/*
 * Puts newly acquired tool items into empty toolbar slots. Update polls the inventory version.
 * When it changes, the owning client tries the priority items first and then every inventory slot,
 * and each item goes through AddItem. An item is slotted only the first time it enters the known
 * set, so tools the player removed from the toolbar are not added back. The known set is seeded
 * from the current slots and synced on initial state. It is also saved and loaded.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class ToolbarConfigAutofill : NetworkBehaviour, IPersistentBehaviour<ToolbarConfigAutofill.Data> {
    [NotNull]
    [SerializeField]
    [Tooltip("These items are added onto toolbar first when there's multiple items to add at once (loading older saves)")]
    private ItemDefinition[] m_priorityItems = EmptyArray<ItemDefinition>.Value;

    /// <summary>
    /// Every tool item seen so far, whether or not it is still on the toolbar.
    /// </summary>
    private HashSet<ItemDefinition> m_knownItems = new HashSet<ItemDefinition>();

    [NotNull]
    [SerializeField]
    private ToolbarConfig m_config;
    
    [NotNull]
    [SerializeField]
    private Inventory m_inventory;

    private int m_inventoryVersion;

    private void Start() {
        // Items already on the toolbar count as known, so they are never placed a second time.
        foreach (var item in m_config.Slots) {
            if (item != null) m_knownItems.Add(item);
        }
    }

    private void Update() {
        // Only the owning client or the server tracks inventory changes. Only the owner places
        // items in slots.
        if(localPlayerAuthority || NetworkServer.active) {
            if(m_inventory.Version != m_inventoryVersion) {
                m_inventoryVersion = m_inventory.Version;
                // This is the first free slot. AddItem treats a negative value as a full toolbar.
                int emptySlot = m_config.Slots.IndexOf(null);
                if (localPlayerAuthority) {
                    foreach (var slot in m_priorityItems) {
                        if (m_inventory.Contains(slot)) {
                            AddItem(slot, ref emptySlot);
                        }
                    }
                }

                foreach(var slot in m_inventory.Slots) 
                    AddItem(slot.Item, ref emptySlot);
            }
        }
    }

    private void AddItem(ItemDefinition item, ref int emptySlot) {
        // Add runs before the authority and slot checks, so the server, or a client with a full
        // toolbar, still marks new tools as known without placing them.
        if (item is ToolItemDefinition tool && m_knownItems.Add(tool) && localPlayerAuthority && emptySlot >= 0) {
            if (!m_config.Slots.Contains(tool)) {
                m_config.SetSlot(emptySlot, tool);
                // The search for the next free slot starts just after the slot that was filled.
                emptySlot = m_config.Slots.IndexOf(null, emptySlot + 1);
            }
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState) {
        if (initialState) {
            // The item count is written first so OnDeserialize knows how many definitions to read.
            writer.WritePackedUInt32((uint)m_knownItems.Count);
            foreach (var item in m_knownItems)
                writer.SerializeDefinition(item);
            return true;
        }
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        if (initialState) {
            // The set is rebuilt from the received data, and entries that fail to resolve to an
            // ItemDefinition are skipped.
            m_knownItems.Clear();
            int count = (int) reader.ReadPackedUInt32();
            for (int i = 0; i < count; ++i) {
                var item = reader.DeserializeDefinition() as ItemDefinition;
                if(item != null)
                    m_knownItems.Add(item);
            }
        }
    }

    void IPersistentBehaviourBase<Data>.Save(Data data) {
        data.KnownItems = m_knownItems.ToArray();
    }

    void IPersistentBehaviour<Data>.Load(Data data) {
        // Loaded items are merged into the current set rather than replacing it.
        m_knownItems.AddRange(data.KnownItems);
    }

    public class Data : DataComponent {
        public ItemDefinition[] KnownItems;
    }
}
