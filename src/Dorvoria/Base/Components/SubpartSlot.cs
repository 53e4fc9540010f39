/*
 * Holds at most one Subpart instance as a child of the slot. SetSubpart replaces it: it destroys
 * the old instance, instantiates the new prefab at the slot's pose, and spawns it on the network
 * when the server is active. The network overrides keep the child matched to the slot by clearing
 * it on clients, spawning it on the server, and rebuilding its observers. Persistence stores the
 * item, the variant key and the subpart's own saved data. Load rebuilds the instance first and
 * then restores that data, and the child is reported to the persistent hierarchy.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using UnityObject = UnityEngine.Object;

/// <summary>
/// Class responsible for management of subparts.
/// </summary>
[SelectionBase]
public class SubpartSlot : NetworkChild, IPersistentBehaviour<DataSubpartSlot>, IPersistentHierarchy
{
    /// <summary>
    /// Matches the serialized field name m_subpart, so the property can be looked up by name.
    /// </summary>
    public const string SubpartPropertyName = "m_subpart";

    [NotNull]
    [SerializeField]
    [FormerlySerializedAs("SlotName")]
    [Tooltip("The name of the slot, only subparts with same slot name can be attached.")]
    private string m_slotName;

    [SerializeField]
    [Tooltip("Subpart instance")]
    private Subpart m_subpart;

    [SerializeField]
    [Tooltip("Subpart which owns the slot, when assigned building tool works 'through empty slot'")]
    private Subpart m_fallbackTarget;

    public string SlotName => m_slotName;

    public Subpart Subpart => m_subpart;

    public Subpart FallbackTarget => m_fallbackTarget;

    #region Network

    public override void OnClientClear()
    {
        if (m_subpart != null)
        {
            Destroy(m_subpart.gameObject);
            m_subpart = null;
        }
    }

    public override void OnServerSpawn()
    {
        if (m_subpart != null)
            NetworkServer.Spawn(m_subpart.netIdentity);
    }

    public override void OnObserverChanged(NetworkConnection clientConnection)
    {
        if (m_subpart != null)
            m_subpart.netIdentity.RebuildObserver(clientConnection);
    }

    #endregion

    public virtual bool CanSwitchSubpart(Subpart subpart, out string notificationId)
    {
        notificationId = null;
        // The removal check runs first and short-circuits on failure. notificationId therefore
        // holds the value from the last check that was called.
        return (m_subpart == null || m_subpart.CanRemoveFrom(this, out notificationId)) &&
            (subpart == null || subpart.CanInstantiateInto(this, out notificationId));
    }

    public virtual Subpart SetSubpart(Subpart prefab)
    {
        if (m_subpart != null)
        {
            // The old instance is always destroyed first, so a null prefab simply empties the
            // slot.
            m_subpart.gameObject.DestroyAuto();
            m_subpart = null;
        }

        if (prefab != null)
        {
            // It is parented to the slot at the slot's position and rotation, so it moves with the
            // slot.
            m_subpart = EditorUtils.Instantiate(prefab, transform.position, transform.rotation, transform);

            if (NetworkServer.active)
                NetworkServer.Spawn(m_subpart.netIdentity);
        }

        return m_subpart;
    }

    public Subpart SetSubpart(ItemDefinition subpartItem, string variantKey)
    {
        // A null item clears the slot.
        return SetSubpart(subpartItem != null ? subpartItem.GetPrefabOrDefault<Subpart>(variantKey) : null);
    }

    #region IPersistentBehaviour<DataSubpartSlot> implementation

    void IPersistentBehaviour<DataSubpartSlot>.Load(DataSubpartSlot data)
    {
        var subpart = SetSubpart(data.SubpartItem, data.VariantName);

        // Saved state is applied only after the new instance exists. With no saved subpart data,
        // the fresh prefab state is kept.
        if (subpart != null && data.Subpart != null)
            subpart.gameObject.Load(data.Subpart);
    }

    void IPersistentBehaviourBase<DataSubpartSlot>.Save(DataSubpartSlot data)
    {
        if (m_subpart != null)
        {
            data.SubpartItem = m_subpart.Item;
            data.VariantName = m_subpart.VariantKey;
            PersistenceExtensions.Save(m_subpart.gameObject, ref data.Subpart, null);
        }
        else
        {
            // Clearing all three fields records an empty slot. Load turns this back into an empty
            // slot through SetSubpart with a null item.
            data.SubpartItem = null;
            data.VariantName = null;
            data.Subpart = null;
        }
    }

    void IPersistentHierarchy.GetChildren(HashSet<GameObject> results)
    {
        if (m_subpart != null)
            results.Add(m_subpart.gameObject);
    }

    #endregion

    #region Validation

    [Validate("Subpart slot not referenced by any explicit persistance")]
    protected bool IsIncludedInExplicitPersistance => transform.parent == null || gameObject.TryGetComponentInParent(true, out ExplicitPersistence explicitPersistence) && explicitPersistence.TryGetIndex(gameObject, out _);

    #endregion
}
