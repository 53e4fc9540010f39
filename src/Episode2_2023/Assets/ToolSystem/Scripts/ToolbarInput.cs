/*
 * Turns the local player's input into tool changes on Tools: the hand computer toggle, numbered
 * slot actions, next and previous cycling, and empty hands. SetTool applies a change at once, and
 * on a client it also sends a command so the server's OnCmdSetTool applies the same CanUseTool
 * check and activation. When switching to the hand computer, the previously held tool is
 * remembered, so toggling the hand computer again restores that tool. While the hand computer is
 * active, slot actions go to it and next and previous cycling is skipped.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

[RequireComponent(typeof(Tools))]
public class ToolbarInput : NetworkBehaviour
{
    [NotNull, SerializeField] private Tools m_tools;
    [NotNull, SerializeField] private ToolbarConfig m_toolbar;
    [NotNull, SerializeField] private ToolItemDefinition m_handComputerItem;

    [NotNull, SerializeField, Tooltip("Tool input: firing, building, switching tools, changing weapon settings, selecting objects to build")]
    private InputComponent m_input;
    
    // All actions used for choosing tools or switching them
    [NotNull, SerializeField] private InputActionReference m_nextTool;
    [NotNull, SerializeField] private InputActionReference m_previousTool;
    [NotNull, SerializeField] private InputActionReference m_emptyHands;
    [NotNull, SerializeField] private InputActionReference m_handComputer;
    [NotNull, SerializeField, Tooltip("Input actions, one for each slot starting with slot 0")] 
    private InputActionReference[] m_slots;

    /// <summary>
    /// Set only when a non-hand-computer tool is replaced by the hand computer.
    /// </summary>
    private ToolItemDefinition m_lastTool;

    public InputComponent Input => m_input;
    public Tools Tools => m_tools;
    public ToolbarConfig Config => m_toolbar;
    public InputActionReference EmptyHandsAction => m_emptyHands;
    public InputActionReference NextToolAction => m_nextTool;
    public InputActionReference PreviousToolAction => m_previousTool;
    public ArrayReader<InputActionReference> SlotInputActions => m_slots;
    public InputActionReference HandComputerAction => m_handComputer;
    public ToolItemDefinition HandComputerItem => m_handComputerItem;

    public bool HasLocalInput => isLocalPlayer && m_input != null && m_input.HasInput;
    
    /// <summary>
    /// Static binding that makes the command run OnCmdSetTool on the receiving component.
    /// </summary>
    private static readonly CommandCall<ToolbarInput, ToolItemDefinition> m_cmdSetTool =
        new CommandCall<ToolbarInput, ToolItemDefinition>(
            (comp, data) => comp.OnCmdSetTool(data));

    void Update()
    {
        if (HasLocalInput)
        {
            HandleToolSelectionInput(m_tools.ActiveTool as HandComputer);
        }
    }

    /// <summary>
    /// The server repeats the CanUseTool check instead of accepting the client's choice as given.
    /// </summary>
    private void OnCmdSetTool(ToolItemDefinition tool)
    {
        if (m_tools.CanUseTool(tool))
        {
            StoreLastTool(tool);
            m_tools.ActivateTool(tool);
        }
    }

    public void SetTool(ToolItemDefinition tool)
    {
        if (m_tools.CanUseTool(tool))
        {
            // On the server the local call already is the authoritative change, so no command is
            // sent.
            if (!NetworkServer.active)
            {
                m_cmdSetTool.CallCommand(this, tool);
            }
            // Must run before ActivateTool, because it reads the tool that is still active.
            StoreLastTool(tool);
            m_tools.ActivateTool(tool);
        }
    }

    void HandleToolSelectionInput(HandComputer handComputer)
    {
        if (m_handComputer.action.triggered)
        {
            if (m_tools.ActiveToolItem != m_handComputerItem)
            {
                SetTool(m_handComputerItem);
            }
            else
            {
                ActivateLastTool();
            }
            // The hand computer action consumes the frame, so slot and cycle input are ignored.
            return;
        }

        for (int i = 0; i < m_slots.Length; i++)
        {
            if (m_slots[i].action.triggered)
            {
                if (handComputer == null)
                {
                    ToolItemDefinition tool = m_toolbar.Slots.At(i) as ToolItemDefinition;
                    // Pressing the slot of the already active tool empties the hands; a slot whose
                    // item is not a ToolItemDefinition also yields null.
                    SetTool(m_tools.ActiveToolItem != tool ? tool : null);
                    return;
                }

                // A true result consumes the frame; otherwise the loop checks later slots.
                if (handComputer.Toggle(i))
                {
                    return;
                }
            }
        }

        // In case of HC we do nothing
        if (handComputer == null)
        {
            // Acts only while the button is held; wrapping is allowed only on the frame it went
            // down, so later triggers while held stop at the ends of the toolbar.
            if (m_nextTool.action.triggered && m_nextTool.action.IsPressed())
            {
                ActivateNextSlot(true, m_nextTool.action.WasPressedThisFrame());
            }

            if (m_previousTool.action.triggered && m_previousTool.action.IsPressed())
            {
                ActivateNextSlot(false, m_previousTool.action.WasPressedThisFrame());
            }
        }

        if (m_emptyHands.action.triggered)
        {
            SetTool(null);
            return;

        }
    }

    private void StoreLastTool(ToolItemDefinition tool)
    {
        var activeTool = m_tools.ActiveToolItem;
        if (activeTool != m_handComputerItem && tool == m_handComputerItem)
        {
            m_lastTool = activeTool;
        }
    }

    /// <summary>
    /// Empties the hands first, so the result is empty hands when no usable last tool is stored.
    /// </summary>
    public void ActivateLastTool()
    {
        SetTool(null);

        ToolItemDefinition lastTool = m_lastTool;
        if (lastTool != null && lastTool != m_handComputerItem)
        {
            SetTool(lastTool);
        }
    }

    /// <summary>
    /// With wrap, positions 0..Count are cycled and position Count means empty hands. Example:
    /// three slots, active index 2, forward: start = 2 + 1 = 3, which equals Count, so the hands
    /// are emptied. Slots holding the hand computer, non-tool items or unusable tools are skipped.
    /// </summary>
    private void ActivateNextSlot(bool forward, bool wrap)
    {
        ToolItemDefinition tool = m_tools.ActiveToolItem;
        int index = tool != null ? m_toolbar.Slots.IndexOf(tool) : -1;
        int direction = forward ? 1 : -1;

        if (wrap)
        {
            int start = MathUtil.Mod(index, m_toolbar.Slots.Count + 1) + direction;
            for (int i = 0; i < m_toolbar.Slots.Count + 1; i++)
            {
                int itemIndex = MathUtil.Mod(start + i * direction, m_toolbar.Slots.Count + 1);
                
                if (itemIndex == m_toolbar.Slots.Count)
                {
                    SetTool(null);
                    break;
                }
                else
                {
                    var item = m_toolbar.Slots[itemIndex];
                    if (item != m_handComputerItem &&
                        item is ToolItemDefinition toolItem &&
                        m_tools.CanUseTool(toolItem))
                    {
                        SetTool(toolItem);
                        break;
                    }
                }
            }            
        }
        else
        {
            if (index < 0)
            {
                // From empty hands, or a tool not in the toolbar, forward starts at slot 0 and
                // backward at the last slot.
                index = forward ? 0 : m_toolbar.Slots.Count - 1;
            }
            else
            {
                index += direction;
            }

            // Without wrap the search stops at either end and leaves the current tool unchanged if
            // nothing qualifies.
            for (int itemIndex = index; itemIndex >= 0 && itemIndex < m_toolbar.Slots.Count; itemIndex += direction)
            {
                if (m_toolbar.Slots[itemIndex] != m_handComputerItem &&
                    m_toolbar.Slots[itemIndex] is ToolItemDefinition toolItem &&
                    m_tools.CanUseTool(toolItem))
                {
                    SetTool(toolItem);
                    break;
                }
            }
        }
    }

}
