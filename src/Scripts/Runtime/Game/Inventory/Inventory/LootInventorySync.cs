/*
 * Synchronises only whether a LootInventory's target object is active, sent as one bool.
 */
using UnityEngine;
using UnityEngine.Networking;

public class LootInventorySync : NetworkBehaviour
{
    [NotNull] [SerializeField] private LootInventory m_inventory;

    protected override void Reset()
    {
        base.Reset();
        TryGetComponent(out m_inventory);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Writer and reader both skip when Target is null, so both ends must agree on whether the
        // target exists, or the stream falls out of step.
        if (m_inventory.Target != null)
        {
            writer.WriteBool(m_inventory.Target.activeSelf);
            // Returning true tells the networking layer that data was written.
            return true;
        }

        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (m_inventory.Target != null)
        {
            m_inventory.Target.SetActive(reader.ReadBool());
        }
    }

    /// <summary>
    /// Marks this object as dirty so <see cref="OnSerialize"/> will be called on next network sync.
    /// </summary>
    public void MarkDirty()
    {
        // Setting every bit marks all of this behaviour's sync state dirty.
        SetDirtyBit(uint.MaxValue);
    }
}
