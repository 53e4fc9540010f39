/*
 * Drives the player toward having one of the listed tools active (equip true) or none of them
 * active (equip false). For equipping it walks an ordered ladder of hints: obtain, put on toolbar,
 * close inventory, put away the hand computer, equip. Each call adds only the first unmet step.
 * Without a ToolbarInput on the player the task stays unfinished.
 */
using UnityEngine;

public class TaskEquip : TaskScript<bool>
{
    [SerializeField, NotNull, Tooltip("Tool that should be (de)equipped. Multiple alternatives can be specified.")]
    ToolItemDefinition[] m_tools = EmptyArray<ToolItemDefinition>.Value;

    [SerializeField, NotNull]
    TaskDescription m_obtainTool;
    
    [SerializeField, NotNull]
    TaskDescription m_putToolOnToolbar;

    [SerializeField, NotNull]
    TaskDescription m_closeInventory;

    [SerializeField, NotNull]
    TaskDescription m_equipTool;

    [SerializeField, NotNull]
    TaskDescription m_unqeuipTool;

    /// <summary>
    /// Public entry so other tasks, such as TaskFixBreaches, can pass the flag directly.
    /// </summary>
    public new bool UpdateProgress(in bool equip) => base.UpdateProgress(in equip);

    protected override bool OnUpdateProgress(in bool equip)
    {
        if (QuestBehaviour.Player.TryGetComponentSafe<ToolbarInput>(out var input))
        {
            // The active tool counts only when it is one of the listed alternatives. Any other
            // active tool is treated as none.
            var activeTool = m_tools.Contains(input.Tools.ActiveToolItem) ? input.Tools.ActiveToolItem : null;

            if (equip && activeTool == null)
            {
                var tool = FindAvailableTool(input);

                // With no carried tool the hint names the first alternative, so m_tools needs at
                // least one entry here.
                if (tool == null)
                    Actions.Add(m_obtainTool, m_tools[0]);
                else if(tool != input.HandComputerItem && !input.Config.Slots.Contains(tool))
                    Actions.Add(m_putToolOnToolbar, tool);
                else if(UiScreenManager<GameWindowManager>.Instance.IsOpened(GameWindows.Inventory))
                    Actions.Add(m_closeInventory);
                else if (tool != input.HandComputerItem && input.Tools.ActiveToolItem == input.HandComputerItem)
                    Actions.Add(m_unqeuipTool, input.HandComputerItem);
                else
                    Actions.Add(m_equipTool, tool);
                
                return false;
            }
            
            if (!equip && activeTool != null)
            {
                Actions.Add(m_unqeuipTool, activeTool);
                return false;
            }

            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Prefers a carried tool that is already in a toolbar slot. Otherwise it returns the first
    /// carried alternative in m_tools order, or null when none is carried.
    /// </summary>
    ToolItemDefinition FindAvailableTool(ToolbarInput input)
    {
        ToolItemDefinition fallback = null;
        
        //Find first tool, which is player carrying
        foreach (var tool in m_tools)
        {
            if (QuestPlayerBinding.Current.Inventory.Contains(tool))
            {
                if (input.Config.Slots.Contains(tool))
                    return tool;
                
                if (fallback == null)
                    fallback = tool;
            }
        }

        return fallback;
    }
}
