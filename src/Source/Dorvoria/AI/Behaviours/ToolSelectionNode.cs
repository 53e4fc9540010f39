/*
 * Keeps the AI's active tool switched between the primary and secondary default tools. The choice
 * depends on the target, each weapon's minimum range and a cooldown after the secondary fires. A
 * fire-event handler on the active secondary weapon records when it last fired. That handler is
 * attached in OnStart or when Tick activates the secondary, and detached in OnStop. Tick runs
 * every 0.3 seconds and never returns a child, so the node keeps running until stopped.
 */
using Rock;
using UnityEngine;

/// <summary>
/// Selects tool based on target and conditions.
/// Node runs forever and keeps returning None
/// </summary>
[NodeDescription("ToolSelection", "Selects tool based on target and conditions. Node runs forever and keeps returning None")]
public class ToolSelectionNode : AiNode
{
    [Parameter]
    public Tools Tools;
    [Parameter]
    public Target Target;

    [Parameter, Tooltip("Cooldown time from when the secondary weapon fires")]
    public float SecondaryWeaponCooldown;

    /// <summary>
    /// Prefab weapon components, filled on demand by IsTooCloseFor so each is looked up once.
    /// </summary>
    private Weapon                m_primaryWeaponPrefab;
    private Weapon                m_secondaryWeaponPrefab;
    /// <summary>
    /// The live secondary weapon whose Event currently carries m_weaponEvent.
    /// </summary>
    private Weapon                m_secondaryWeapon;
    /// <summary>
    /// Time.time of the last secondary shot. Zero means it has not fired, and the cooldown check
    /// ignores it.
    /// </summary>
    private float                 m_fireTime;
    private WeaponEventDelegate   m_weaponEvent;

    private ToolSelectionNode()
    {
        // The handler is cached so that the same delegate instance is added and removed.
        m_weaponEvent = OnWeaponEvent;
    }

    public override float TickInterval => 0.3f;

    public override AiResult OnStart()
    {
        var secondaryItem = ArrayHelper.At(Tools.DefaultTools, 1, null);
        // If the secondary is already active when the node starts, it is hooked so its shots start
        // the cooldown.
        if (Tools.ActiveToolItem == secondaryItem && m_secondaryWeapon != Tools.ActiveTool)
        {
            var weapon = Tools.ActiveTool as Weapon;
            if (weapon != null)
            {
                m_secondaryWeapon        = weapon;
                m_secondaryWeapon.Event += m_weaponEvent;
            }
        }

        return Tick();
    }

    public override void OnStop()
    {
        if (m_secondaryWeapon != null)
        {
            m_secondaryWeapon.Event -= m_weaponEvent;
            m_secondaryWeapon =  null;
        }
    }

    public override AiResult Tick()
    {
        var primaryItem   = ArrayHelper.At(Tools.DefaultTools, 0, null);
        var secondaryItem = ArrayHelper.At(Tools.DefaultTools, 1, null);

        ToolItemDefinition selected;
        if (Target != null)
        {
            // Order matters: no secondary or a target inside its minimum range, then the cooldown,
            // then player and range checks. For example, a cooldown of 2 with a shot at 10.0 and a
            // tick at 11.0 gives 1.0 < 2, so the primary is held.
            if (secondaryItem == null || IsTooCloseFor(secondaryItem, ref m_secondaryWeaponPrefab))
            {
                // If can't use the chosen weapon fall back to the primary
                selected = primaryItem;
            }
            else if (m_fireTime > 0 && Time.time - m_fireTime < SecondaryWeaponCooldown)
            {
                // Wait for more shots
                selected = primaryItem;
            }
            else if ((Target.Flags & TargetTags.Player) == 0 || IsTooCloseFor(primaryItem, ref m_primaryWeaponPrefab))
            {
                // Non-player targets always get the secondary once the checks above pass. Players
                // get it only when they are inside the primary's minimum range.
                selected = secondaryItem;
            }
            else
            {
                selected = primaryItem;
            }
        }
        else
        {
            selected = primaryItem;
        }
        
        // Activation and rewiring happen only when the choice changes, so an unchanged selection
        // costs nothing.
        if (Tools.ActiveToolItem != selected)
        {   
            Tools.ActivateTool(selected);

            if (selected == secondaryItem && m_secondaryWeapon != Tools.ActiveTool)
            {
                // The handler moves from the old secondary weapon to the new one, so only one
                // weapon reports fire times.
                if (m_secondaryWeapon != null)
                    m_secondaryWeapon.Event -= m_weaponEvent;

                var weapon = Tools.ActiveTool as Weapon;
                if (weapon != null)
                {
                    m_secondaryWeapon        = weapon;
                    m_secondaryWeapon.Event += m_weaponEvent;
                }
            }
        }

        // A null node result keeps the node alive without starting a child.
        return (AiNode)null;
    }

    private void OnWeaponEvent(WeaponEventKind eventType, ref AmmoStats stats)
    {
        if (eventType == WeaponEventKind.Fire)
        {
            m_fireTime = Time.time;
        }
    }

    private bool IsTooCloseFor(ToolItemDefinition weapon, ref Weapon cache)
    {
        // Distance is measured from the transform of the AI context, which is cast to a Component.
        var me = ((Component)AiThread.Current.Context).transform;
        // A zero or negative minimum range means the weapon is never too close. For example, range
        // 5 gives a bound of 25, and a target 4 away (16) is too close.
        if (weapon.Prefab.TryCacheComponentSafe(ref cache) && cache.AiMinimumRange > 0)
        {
            return (me.position-Target.WorldAimPoint).sqrMagnitude < (cache.AiMinimumRange*cache.AiMinimumRange);
        }

        return false;
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        // Tick never hands control to a child, so a child finishing is not supported.
        throw new System.NotSupportedException();
    }
}
