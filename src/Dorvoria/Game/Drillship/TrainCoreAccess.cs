/*
 * Lets a user claim a drillship by spending a core item from their inventory. The static
 * constructor builds one shared condition list: the base use-target checks, then four access
 * checks that each report failure through ClaimFailed. It also builds a single Claim action
 * guarded by those conditions. Awake must find the parent TrainRuntime before any check runs.
 * Claim repeats the inventory search, consumes one item, installs it as the core and adds the user
 * to the crew.
 */
using Rock.Text;
using UnityEngine;
using UnityEngine.Networking;

public class TrainCoreAccess : UseTarget
{
    static UseConditionList<TrainCoreAccess> m_conditions;
    [SerializeField] string m_claimingHelpPageId;
    TrainRuntime m_runtime;

    static UseActionList<TrainCoreAccess> m_actions;

    static TrainCoreAccess()
    {
        var conditions = new UseConditionList<TrainCoreAccess>();
        // The inherited use-target conditions are added ahead of the claim-specific checks.
        conditions.Add(UseTarget.m_conditions);
        conditions.Add(
            "AlreadyClaimed",
            UseConditionMode.Access,
            x => !x.IsInCrew(CurrentUser),
            x => x.ClaimFailed("CannotClaimAlreadyClaimed"));
        conditions.Add(
            "IsAllowedToClaim",
            UseConditionMode.Access,
            x => x.IsAllowedToClaim(CurrentUser),
            x => x.ClaimFailed("ClientCannotClaimNow"));
        // Checked with core health ignored, so a user with a suitable core that is not an override
        // still passes here and gets the not-damaged message from the next check instead.
        conditions.Add(
            "HasItem",
            UseConditionMode.Access,
            x => x.HasItem(CurrentUser),
            x => x.ClaimFailed("CannotClaimNoItem", x.m_runtime.Upgrades.Core.Name));
        conditions.Add(
            "IsClaimable",
            UseConditionMode.Access,
            x => x.IsClaimable(CurrentUser),
            x => x.ClaimFailed("CannotClaimNotDamaged"));
        m_conditions = conditions;

        m_actions =
            new UseActionList<TrainCoreAccess>
                {
                    { "Claim", m_conditions, s => s.Claim(CurrentUser) }
                };
    }

    public TrainRuntime Runtime => m_runtime;

    public override UseActionList Actions => m_actions.With(this);
    /// <summary>
    /// Index 0 is the Claim action, the only entry in m_actions.
    /// </summary>
    public UseActionList.Element ClaimAction => Actions[0];

    void Awake()
    {
        m_runtime = GetComponentInParent<TrainRuntime>();
    }

    bool IsInCrew(GameObject user)
    {
        return m_runtime.Upgrades.Crew.IsCrew(user);
    }

    bool IsAllowedToClaim(GameObject user)
    {
        // Without an active server this always passes, so clients do not block the claim here.
        if (!NetworkServer.active)
        {
            return true;
        }

        var host = Player.Host;
        if (host == null)
        {
            Debug.LogError("No host player found");
            return false;
        }

        // On the server the host may always claim; any other user may claim only while the host
        // has no primary drillship.
        return host == user ||
               host.AsCrew().PrimaryDrillship == null;
    }

    bool HasItem(GameObject user)
    {
        return TryFindItemSlot(user, ignoreCoreHealth: true, out _, out _, out _);
    }

    bool IsClaimable(GameObject user)
    {
        return m_runtime.IsClaimable ||
               (TryFindItemSlot(
                   user,
                   ignoreCoreHealth: false,
                   out _,
                   out _,
                   out var coreItem) && coreItem.IsCoreOverride);
    }

    void Claim(GameObject user)
    {
        // The item is removed before anything is installed; if removal does not take exactly one
        // item, nothing changes and an error is logged.
        if (TryFindItemSlot(user, false, out var inventory, out var slotIndex, out var coreItem) &&
            inventory.Remove(slotIndex, 1) == 1)
        {
            m_runtime.Upgrades.Core = coreItem;
            m_runtime.Upgrades.Crew.Claim(user);
        }
        else
        {
            Debug.LogError("Drillship claim error, conditions passed, but item not found");
        }
    }

    bool TryFindItemSlot(
        GameObject user,
        bool ignoreCoreHealth,
        out Inventory inventory,
        out int slotIndex,
        out TrainCoreItemDefinition coreItem)
    {
        slotIndex = 0;
        coreItem = null;
        return user.TryGetComponentSafe(out inventory) && TryFindItemSlot(inventory, ignoreCoreHealth, out slotIndex, out coreItem);
    }

    bool TryFindItemSlot(
        Inventory inventory,
        bool ignoreCoreHealth,
        out int slotIndex,
        out TrainCoreItemDefinition coreItem)
    {
        var requiredSlotCount = m_runtime.Upgrades.Core.SlotCount;
        // An undamaged drillship can only be claimed with an override core, unless health is
        // ignored.
        var requiresOverrideCore = !ignoreCoreHealth && !m_runtime.IsClaimable;
        slotIndex = -1;
        coreItem = null;
        for (var i = 0; i < inventory.SlotCount; i++)
        {
            if (inventory.TryGetSlot(i, out var slot) &&
                slot.Amount >= 1 &&
                slot.Item is TrainCoreItemDefinition item &&
                CanInstall(item, requiredSlotCount, requiresOverrideCore) &&
                IsBetterCore(item, coreItem))
            {
                slotIndex = i;
                coreItem = item;
            }
        }

        // slotIndex stays -1 when no slot matches, so the result is false.
        return slotIndex >= 0;
    }

    bool CanInstall(TrainCoreItemDefinition item, int requiredSlotCount, bool requiresOverrideCore)
    {
        return item.SlotCount >= requiredSlotCount && (!requiresOverrideCore || item.IsCoreOverride);
    }

    bool IsBetterCore(TrainCoreItemDefinition left, TrainCoreItemDefinition right)
    {
        // Prefers a non-override core, then the fewest slots; ties keep the earlier slot. With
        // required 3 and slots [override 4, normal 6, normal 3], the picks go slot 0, then 1, then
        // 2.
        return right == null || (right.IsCoreOverride && !left.IsCoreOverride) || (right.IsCoreOverride == left.IsCoreOverride && left.SlotCount < right.SlotCount);
    }

    void ClaimFailed(string notificationToDisplay)
    {
        ClaimFailed(notificationToDisplay, EmptyArray<object>.Value);
    }

    void ClaimFailed(string notificationToDisplay, params object[] args)
    {
        HudNotifications.Add(notificationToDisplay, args);
        // Each failure also enables the help page set in m_claimingHelpPageId.
        EnabledHelpPages.Instance.AddPageClient((StringSpan)m_claimingHelpPageId);
    }
}
