/*
 * Spawns subparts across the network and reattaches them under their slot on receiving clients.
 * PrepareSpawner finds the parent SubpartSlot and the subpart's asset id and disables spawning if
 * either is missing. WriteSpawnData then sends those two values, and the static OnSpawn handler
 * reads them in the same order, finds the subpart prefab and asks the slot to set it. Whether a
 * connection observes the subpart is decided by the slot's network parent.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Component which handles network communication for subparts.
/// </summary>
[DisallowMultipleComponent]
public class SubpartSync : NetworkSpawnerSimple
{
    [NotNull, SerializeField]
    private Subpart m_subpart;

    private SubpartSlot m_slot;
    /// <summary>
    /// Both m_slot and m_assetId are filled by PrepareSpawner and then read by WriteSpawnData.
    /// </summary>
    private NetworkAssetId m_assetId;

    public override short NetMsgType => 53;

    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        // Uses the same number as NetMsgType, so spawn messages sent by this class reach OnSpawn.
        Register(53, OnSpawn);
    }

    protected override void Reset()
    {
        base.Reset();
        // Fills the serialized subpart reference from this GameObject when the component is reset.
        TryGetComponent(out m_subpart);
    }

    #region State Synchronization

    protected override bool PrepareSpawner()
    {
        if (!transform.parent.TryGetComponentSafe(out m_slot))
        {
            Debug.LogError("Subpart spawn disabled for " + m_subpart.Item.name + ":" + m_subpart.VariantKey + ", SubpartSlot (parent) not found " + gameObject.name, gameObject);
            return false;
        }

        if (m_slot.NetworkParent == null)
        {
            // Subpart in persistent prefab (for example spaceship parts) those are not network object. Subparts in static scene objects are prefab instances, so those are ok
            Debug.LogError("Subpart spawn disabled for " + m_subpart.Item.name + ":" + m_subpart.VariantKey + ", SubpartSlot (parent) does not have NetworkParent " + gameObject.name, gameObject);
            return false;
        }
        else
        {
            // A negative index means the slot has no entry in its network parent, so the slot
            // cannot be written as a network child.
            if (m_slot.ChildIndex < 0)
            {
                Debug.LogError("Subpart spawn disabled for " + m_subpart.Item.name + ":" + m_subpart.VariantKey + ", SubpartSlot (parent) does not have entry in NetworkParent " + gameObject.name, gameObject);
                return false;
            }

            if (!RuntimeAssetCache<NetworkResources>.Instance.Subparts.TryGet(m_subpart, out m_assetId))
            {
                Debug.LogError("Subpart " + m_subpart.Item.name + ":" + m_subpart.VariantKey + " not found in NetworkResources, spawn disabled " + gameObject.name, gameObject);
                return false;
            }
        }

        return true;
    }

    #endregion

    #region Network Spawning

    public override bool OnCheckObserver(NetworkConnection conn, bool currentlyVisible)
    {
        // With no slot or no network parent every connection observes the subpart; otherwise
        // visibility follows the parent.
        return m_slot == null || m_slot.NetworkParent == null || m_slot.NetworkParent.IsVisible(conn, 2);
    }

    private static GameObject OnSpawn(NetworkReader reader)
    {
        var assetId = NetworkAssetIdSerialization.ReadAssetId(reader);
        var slot = NetworkSerializerExtensions.DeserializeNetworkChild<SubpartSlot>(reader);

        // Returns null when the slot cannot be resolved or the asset id has no cached subpart.
        if (slot != null && RuntimeAssetCache<NetworkResources>.Instance.Subparts.TryGet(assetId, out Subpart subpart))
            return slot.SetSubpart(subpart).gameObject;

        return null;
    }

    protected override bool WriteSpawnData(NetworkWriter writer)
    {
        // The write order must match the reads in OnSpawn: asset id first, then slot.
        NetworkAssetIdSerialization.Write(writer, m_assetId);
        NetworkSerializers.SerializeNetworkChild(writer, m_slot);
        return true;
    }

    #endregion
}
