/*
 * Offers one ToggleOpen use action that opens or closes the referenced packable module. The action
 * is gated in order by: the target being active, the user's distance, whether the module can be
 * opened, control access, and a server-side check for enough free core slots. Each failed check
 * shows its own HUD notice.
 */
using UnityEngine;

public class PackModuleUseTarget : UseTarget
{
    private static readonly UseConditionList<PackModuleUseTarget> m_conditions = new UseConditionList<PackModuleUseTarget>
    {
        IsActive,
        UseConditions.IsNear<PackModuleUseTarget>(x => x.ValidateDistance(CurrentUser)),
        {
            "CanOpen", UseConditionMode.Access,
            x => x.m_module.CanBeOpened,
            x => HudNotifications.Add("CannotDeployUnderground")
        },
        {
            "HasAccess", UseConditionMode.Access,
            x => x.m_module.CanBeControlledBy(CurrentUser),
            x => HudNotifications.Add("CannotDeployNoAccess")
        },
        {
            "HasSlots", UseConditionMode.Server,
            x => x.m_module.HasEnoughCoreSlotsToOpen(),
            x => HudNotifications.Add("CannotDeployNoCoreSlots", x.m_module.Module.Item.Name)
        },
    };

    private static readonly UseActionList<PackModuleUseTarget> m_actions = new UseActionList<PackModuleUseTarget>
    {
        {"ToggleOpen", m_conditions,
            s =>
            {
                s.m_module.ToggleOpen();
            }
        },
    };

    public override UseActionList Actions => m_actions.With(this);

    [NotNull]
    [SerializeField]
    private PackableModule m_module;

    public PackableModule Module => m_module;

    protected override void Reset()
    {
        base.Reset();
        TryGetComponent(out m_module);
    }

    public void ToggleOpen(GameObject user)
    {
        // Index 0 is ToggleOpen, the only action in the list, so this runs the full chain of
        // checks.
        Actions.Use(0, user);
    }

    private bool ValidateDistance(GameObject user)
    {
        return IsWithinDistance(user) || m_module.Core.CanBeRemoteControlled;
    }
}
