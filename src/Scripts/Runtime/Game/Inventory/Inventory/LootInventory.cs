/*
 * Inventory for loot containers. While locked it rejects insertions, it shows a target object only
 * while any slot is used, and on the server it can destroy itself a set time after becoming empty.
 * This state is refreshed after removals, after adds when not lockable, on locking, and after
 * loading.
 */
using UnityEngine;
using UnityEngine.Networking;

public class LootInventory : Inventory, IPersistentBehaviourPostLoad
{
    [SerializeField]
    [Tooltip("Object active when there's loot")]
    private GameObject m_target;
    [SerializeField]
    [Tooltip("Time after which to destroy inventory when it's empty")]
    private float m_emptyDestroyAfter = -1f;
    [SerializeField]
    [Tooltip("Inventory is lockable and won't allow adding items when locked")]
    private bool m_lockable = true;

    private bool m_isLocked = true;

    public GameObject Target => m_target;

    public bool IsLocked
    {
        // A non-lockable inventory never reports locked, whatever m_isLocked holds.
        get => m_lockable && m_isLocked;
        set
        {
            m_isLocked = value;
            // Only locking refreshes the state; unlocking leaves it as it is.
            if (m_isLocked)
            {
                UpdateState();
            }
        }
    }

    public override bool HasDynamicCapacity => true;

    public override bool TestInsertFilters(ItemDefinition item, PropertySetReader stats)
    {
        return !IsLocked;
    }

    public override int Add(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex)
    {
        int result = base.Add(context, item, stats, amount, hintSlotIndex);

        // Lockable inventories skip the refresh here and get it when IsLocked is set to true.
        if (!m_lockable)
        {
            UpdateState();
        }
        
        return result;
    }

    public override int Remove(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex)
    {
        int result = base.Remove(context, item, stats, amount, hintSlotIndex);
        
        UpdateState();
        
        return result;
    }

    public void UpdateState()
    {
        if (m_target != null)
        {
            m_target.SetActive(UsedSlotCount > 0);
        }
        
        // A negative delay, such as the default -1, turns off self-destruction, and only the
        // server schedules it.
        if (m_emptyDestroyAfter >= 0f && UsedSlotCount == 0 && NetworkServer.active)
        {
            Destroy(gameObject, m_emptyDestroyAfter);
        }
    }

    void IPersistentBehaviourPostLoad.PostLoad()
    {
        UpdateState();
    }
}
