/*
 * Holds the toolbar's item slots and changes them through a network command. Each item can sit in
 * only one slot. Only the initial state is synced, and the slots are saved and loaded through the
 * persistence interface.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ToolbarConfig : NetworkBehaviour, IPersistentBehaviour<DataToolbarConfig> {
    /// <summary>
    /// This static counter is shared by all toolbars and rises on every local SetSlot call, before
    /// the command runs.
    /// </summary>
    public static int Version = 1;
    /// <summary>
    /// Routes the networked slot command to OnCmdSetSlot with its index and item.
    /// </summary>
    private static CommandCall<ToolbarConfig, int, ItemDefinition> m_setSlot = new CommandCall<ToolbarConfig, int, ItemDefinition>((x, data) => x.OnCmdSetSlot(data.Item1, data.Item2));

    [SerializeField]
    private ItemDefinition[] m_slots = new ItemDefinition[10];

    public ArrayReader<ItemDefinition> Slots => m_slots;

    public void SetSlot(int index, ItemDefinition item) {
        Version++;
        m_setSlot.CallCommand(this, index, item);
    }

    /// <summary>
    /// An out-of-range index is ignored, and a null item just clears the slot. A non-null item is
    /// removed from every other slot: placing the item from slot 2 into slot 5 leaves slot 2 empty.
    /// </summary>
    private void OnCmdSetSlot(int index, ItemDefinition item) {
        if (index >= 0 && index < m_slots.Length) {
            m_slots[index] = item;
            if (item != null) {
                for (int i = 0; i < m_slots.Length; ++i) {
                    if (i != index && m_slots[i] == item) {
                        m_slots[i] = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes every slot on initial state only. Returning false for later updates means no change
    /// data is sent.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool initialState) {
        if (initialState) {
            for (int i = 0; i < m_slots.Length; ++i)
                writer.SerializeDefinition(m_slots[i]);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reads the slots in the same order they were written, and any entry that is not an
    /// ItemDefinition becomes null.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        if (initialState) {
            for (int i = 0; i < m_slots.Length; ++i) 
                m_slots[i] = reader.DeserializeDefinition() as ItemDefinition;
        }
    }

    void IPersistentBehaviourBase<DataToolbarConfig>.Save(DataToolbarConfig data) {
        // Stores a reference to the live array, not a copy.
        data.Slots = m_slots;
    }

    void IPersistentBehaviour<DataToolbarConfig>.Load(DataToolbarConfig data) {
        // Slots past the saved data become null, saved entries beyond this toolbar's length are
        // ignored, and the array keeps its own length.
        var source = data.Slots.OrEmpty();
        for (int i = 0; i < m_slots.Length; ++i) {
            m_slots[i] = source.At(i, null);
        }
    }
}
