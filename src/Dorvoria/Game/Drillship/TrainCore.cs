/*
 * Tracks a drillship core's packable modules, the deployed modules that use up core slots, and the
 * state savers, which are grouped by bit index. Registered and deployed modules are kept in sets,
 * and each change bumps a version counter. On an active server, deployment is limited by the
 * core's slot count. Each state saver gets a group bit in a 32-bit mask. Module registration and
 * group changes mark group bits dirty, and Update refreshes the displays of state savers in dirty
 * groups, then clears the mask.
 */
using System.Collections.Generic;
using Rock;
using UnityEngine;
using UnityEngine.Networking;
using static MathUtil;

public class TrainCore : MonoBehaviour
{
    [NotNull, SerializeField] TrainUpgrades m_upgrades;

    [SerializeField, Tooltip("Upgrade which allows remote control of the drillship through drillship view")]
    ItemDefinition m_remoteControlUpgrade;

    /// <summary>
    /// Sum of CoreSlotCount over the modules in m_deployedModule.
    /// </summary>
    int m_usedSlotCount;
    /// <summary>
    /// Bumped on each Register and Unregister call, so readers can spot changes by comparing
    /// against a stored value.
    /// </summary>
    int m_modulesVersion;
    int m_deployedModulesVersion;
    /// <summary>
    /// Bit n is set while a state saver holds group n.
    /// </summary>
    uint m_stateSaverMask;
    /// <summary>
    /// Group bits awaiting a display refresh; collected between frames and consumed in Update.
    /// </summary>
    int m_dirtyGroups;

    public TrainUpgrades Upgrades => m_upgrades;

    public bool CanBeRemoteControlled => m_upgrades.Upgrades.Contains(m_remoteControlUpgrade);

    [DisplaySelf]
    [Display(order: 47)]
    public int UsedSlotCount => m_usedSlotCount;

    public int AvailableSlotCount => SlotCapacity - m_usedSlotCount;

    [Display(order: 64)]
    public int SlotCapacity => m_upgrades != null && m_upgrades.Core != null ? m_upgrades.Core.SlotCount : 0;

    /// <summary>
    /// For example, 3 used slots out of a capacity of 4 gives 0.75.
    /// </summary>
    public float SlotUsage => (float)UsedSlotCount / (float)SlotCapacity;

    public int ModulesVersion => m_modulesVersion;

    public int DeployedModulesVersion => m_deployedModulesVersion;

    public uint StateSaverMask => m_stateSaverMask;

    readonly HashSet<PackableModule> m_modules = new HashSet<PackableModule>();
    readonly HashSet<PackableModule> m_deployedModule = new HashSet<PackableModule>();
    readonly Dictionary<StateSaver, int> m_stateSavers = new Dictionary<StateSaver, int>();

    [DisplaySelf]
    [Display(order: 106)]
    public HashSetReader<PackableModule> Modules => m_modules;

    [DisplaySelf]
    [Display(order: 115)]
    public HashSetReader<PackableModule> DeployedModules => m_deployedModule;

    [DisplaySelf]
    [Display(order: 124)]
    public DictionaryReader<StateSaver, int> StateSavers => m_stateSavers;

    void Awake()
    {
        m_upgrades = GetComponent<TrainUpgrades>();
    }

    void Update()
    {
        if (m_dirtyGroups != 0)
        {
            foreach (var pair in m_stateSavers)
            {
                // For example, group 3 gives the mask 0b1000.
                var groupMask = 1 << pair.Key.Group;
                if ((m_dirtyGroups & groupMask) != 0)
                {
                    pair.Key.RefreshDisplay();
                }
            }

            m_dirtyGroups = 0;
        }
    }

    public void SetGroupDirty(PackableModule module, int oldGroupMask, int newGroupMask)
    {
        // XOR marks only the groups that changed. For example, old 0b0101 and new 0b0110 give
        // 0b0011, which marks groups 0 and 1.
        m_dirtyGroups |= oldGroupMask ^ newGroupMask;
    }

    public void RegisterStateSaver(StateSaver stateSaver, ref int group)
    {
        //verify that the same state saver does not able to register twice
        if (!m_stateSavers.TryGetValue(stateSaver, out var oldGroup))
        {
            // A request of -1, or a group already taken, gets the lowest free bit. For example, a
            // mask of 0b0111 inverts to a value whose lowest set bit is 3, so the group becomes 3.
            if (group == -1 || (m_stateSaverMask & (1 << group)) != 0)
            {
                group = BitScanLow(~m_stateSaverMask);
            }

            // Only a non-negative group sets a mask bit; the saver is recorded with whatever group
            // resulted.
            if (group >= 0)
            {
                m_stateSaverMask |= 1u << group;
            }

            m_stateSavers.Add(stateSaver, group);
        }
        else
        {
            // Registering the same saver again only returns its existing group through the ref.
            group = oldGroup;
        }
    }

    public void UnregisterStateSaver(StateSaver stateSaver)
    {
        if (m_stateSavers.TryGetValue(stateSaver, out var group))
        {
            // Frees the group bit, so a later RegisterStateSaver can hand it out again.
            m_stateSaverMask &= ~(1u << group);
            m_stateSavers.Remove(stateSaver);
        }
    }

    public void Register(PackableModule packableModule)
    {
        // Marks the module's groups dirty, so their state savers refresh on the next Update.
        m_dirtyGroups |= packableModule.GroupMask;
        m_modules.Add(packableModule);
        ++m_modulesVersion;
    }

    public void Unregister(PackableModule packableModule)
    {
        m_dirtyGroups |= packableModule.GroupMask;
        m_modules.Remove(packableModule);
        ++m_modulesVersion;
    }

    public bool RegisterDeployed(PackableModule module)
    {
        // Outside an active server, the slot limit is not enforced. For example, with capacity 4,
        // 3 slots used and a module needing 2, only 1 slot is free, so the server refuses it.
        if (AvailableSlotCount >= module.CoreSlotCount || !NetworkServer.active)
        {
            // A module already in the set is not counted twice.
            if (m_deployedModule.Add(module))
            {
                m_usedSlotCount += module.CoreSlotCount;
                ++m_deployedModulesVersion;
            }

            return true;
        }

        // A refused request still returns true if the module was already deployed.
        return m_deployedModule.Contains(module);
    }

    public void UnregisterDeployed(PackableModule module)
    {
        // Subtracts only when the module was deployed, so repeated calls cannot drive the count
        // below the real total.
        if (m_deployedModule.Remove(module))
        {
            m_usedSlotCount -= module.CoreSlotCount;
            ++m_deployedModulesVersion;
        }
    }
}
