/*
 * Holds the apps placed in the hand computer's slots and keeps clients in step. SetSlot sends a
 * command whose handler moves the app and marks the behaviour dirty. The whole slot array then
 * goes over the network as definition asset ids.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The apps a player placed in the slots of the hand computer; an app stands in one slot at most.
/// </summary>
public class HandComputerConfig : NetworkBehaviour, IPersistentBehaviour<DataHandComputerConfig>
{
    private static readonly CommandCall<HandComputerConfig, int, ComputerAppItem> m_cmdSetSlot =
        new CommandCall<HandComputerConfig, int, ComputerAppItem>((x, data) => x.OnCmdSetSlot(data.Item1, data.Item2));

    [SerializeField]
    private ComputerAppItem[] m_slots = new ComputerAppItem[10];

    public ArrayReader<ComputerAppItem> Slots => m_slots;

    public void SetSlot(int index, ComputerAppItem app)
    {
        m_cmdSetSlot.CallCommand(this, index, app);
    }

    private void OnCmdSetSlot(int index, ComputerAppItem app)
    {
        // Empties any slot already holding this app so it never stands in two slots. A null app
        // skips this and only clears the target slot. E.g. moving an app from slot 2 to slot 5
        // leaves slot 2 null.
        for (int i = 0; i < m_slots.Length; ++i)
        {
            if (app != null && m_slots[i] == app)
                m_slots[i] = null;
        }
        m_slots[index] = app;
        SetDirtyBit(1);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Sends every slot in array order, so OnDeserialize must read back the same count.
        foreach (var slot in m_slots)
            writer.SerializeDefinition(slot);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        for (int i = 0; i < m_slots.Length; ++i)
            m_slots[i] = reader.DeserializeDefinition() as ComputerAppItem;
    }

    void IPersistentBehaviourBase<DataHandComputerConfig>.Save(DataHandComputerConfig data)
    {
        data.Slots = m_slots;
    }

    void IPersistentBehaviour<DataHandComputerConfig>.Load(DataHandComputerConfig data)
    {
        for (int i = 0; i < m_slots.Length; ++i)
            m_slots[i] = data.Slots.At(i, null);
    }
}
