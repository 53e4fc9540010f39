using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A toolbar UI that represents a <see cref="HandComputer"/> tool usage.
/// </summary>
public class HandComputerToolbarUi : ToolToolbarUi<HandComputer>
{
    [NotNull, SerializeField]
    private GameObject m_container;

    [SerializeField]
    private int m_slotCount = 10;


    private HandComputer m_computer;
    private ToolbarInput m_toolbarInput;
    private int m_highlightSlot = -1;


    /// <summary>
    /// The computer being presented by this UI.
    /// </summary>
    public HandComputer Computer
    {
        get { return m_computer; }
    }

    /// <summary>
    /// The toolbar input used by the current tool.
    /// </summary>
    public ToolbarInput Input
    {
        get { return m_toolbarInput; }
    }

    /// <summary>
    /// The index of the slot that's currently highlighted. Highlights the
    /// main app if lower than zero.
    /// </summary>
    public int HighlightSlot
    {
        get { return m_highlightSlot; }
    }


    /// <summary>
    /// Called when this component is enabled.
    /// </summary>
    private void OnEnable()
    {
        m_highlightSlot = -1;

        TemplateCollection.SetChildCount(m_container, m_slotCount, HideFlags.DontSave);
    }

    /// <summary>
    /// Late update for when done.
    /// </summary>
    private void LateUpdate()
    {
        // Update highlight
        if (m_toolbarInput != null && m_toolbarInput.HasLocalInput)
        {
            if (m_toolbarInput.NextToolAction.action.triggered)
            {
                bool wrap = m_toolbarInput.NextToolAction.action.WasPressedThisFrame();
                HighlightNextSlot(true, wrap);
                ActivateHighlight();
            }
            else if (m_toolbarInput.PreviousToolAction.action.triggered)
            {
                bool wrap = m_toolbarInput.PreviousToolAction.action.WasPressedThisFrame();
                HighlightNextSlot(false, wrap);
                ActivateHighlight();
            }
            else if (m_computer != null && m_toolbarInput.Tools.ToolInput.HasFireInput && m_toolbarInput.Tools.ToolInput.Fire.triggered)
            {
                m_computer.Toggle(m_highlightSlot);
            }


            if (EventSystem.current.currentSelectedGameObject == null ||
                !EventSystem.current.currentSelectedGameObject.activeInHierarchy)
            {
                ActivateHighlight();
            }
        }
    }

    /// <summary>
    /// Updates visual of the selected item.
    /// </summary>
    private void ActivateHighlight()
    {
        if (m_highlightSlot >= 0 && m_highlightSlot < m_container.transform.childCount)
        {
            EventSystem.current.SetSelectedGameObject(m_container.transform.GetChild(m_highlightSlot).gameObject);
        }
        else if (EventSystem.current.currentSelectedGameObject != null &&
                 EventSystem.current.currentSelectedGameObject.transform.parent == m_container.transform)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    /// <summary>
    /// Highlights the next slot, wrapping around if needed.
    /// </summary>
    private void HighlightNextSlot(bool forward, bool wrap)
    {
        int index = m_highlightSlot;
        int step = forward ? 1 : -1;

        if (wrap)
        {
            // Wrap around to beginning.
            int next = MathUtil.Mod(index, m_slotCount + 1) + step;
            for (int i = 0, n = m_slotCount + 1; i < n; ++i)
            {
                int checkedNext = MathUtil.Mod(next + (i * step), m_slotCount + 1);
                if (checkedNext == m_slotCount)
                {
                    m_highlightSlot = -1;
                    return;
                }

                if (m_computer != null && m_computer.Config.Slots.At(checkedNext) != null)
                {
                    m_highlightSlot = checkedNext;
                    return;
                }
            }
        }
        else
        {
            // From current position, do not wrap around.
            if (index < 0)
            {
                index = forward ? 0 : m_slotCount - 1;
            }
            else
            {
                index += step;
            }

            for (int i = index; i >= 0 && i < m_slotCount; i += step)
            {
                if (m_computer != null && m_computer.Config.Slots.At(i) != null)
                {
                    m_highlightSlot = i;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Sets the hands empty. Current tool is set by server, and this is used as
    /// a confirmation to switch to the last tool.
    /// </summary>
    public void SetEmptyHands()
    {
        // Switch tool.
        if (m_toolbarInput != null)
            m_toolbarInput.ActivateLastTool();
    }

    /// <summary>
    /// Called when tool instance of this template has changed.
    /// </summary>
    protected override void SetTool(HandComputer tool)
    {
        m_computer = tool;
        if (m_computer != null)
            m_computer.User.TryCacheComponentSafe(ref m_toolbarInput);
        else
            m_toolbarInput = null;
    }

    /// <summary>
    /// Called when this component should be localized.
    /// </summary>
    protected override void Localize(LocalizationProcessor handler)
    {
    }
}
