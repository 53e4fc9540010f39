/*
 * Replaces UI move navigation for a Selectable that sits inside a list-like container. A move
 * along the container's axis (set by m_vertical) goes to the previous or next active child that
 * holds a Selectable. A move across the axis, or a move past either end, uses the fixed up, down,
 * left or right target. GetNext picks between the sibling and the fixed target, and Navigate
 * applies the result only when the target is active.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ContainerUiNavigation : MonoBehaviour, IMoveHandler
{
    [SerializeField]
    [NotNull]
    private Transform m_container;
    [SerializeField]
    [NotNull]
    private Selectable m_selectable;
    [SerializeField]
    private bool m_vertical;
    [SerializeField]
    private Selectable m_up;
    [SerializeField]
    private Selectable m_down;
    [SerializeField]
    private Selectable m_left;
    [SerializeField]
    private Selectable m_right;

    [Validate("Selectable must be inside the container")]
    private bool ValidateSelectableInContainer =>
        m_container == null ||
        m_selectable == null ||
        m_selectable.transform.IsChildOf(m_container);

    public void OnMove(AxisEventData eventData)
    {
        // An event that is already marked used is left alone, so another handler's navigation
        // takes effect.
        if (eventData.used)
        {
            return;
        }
        switch (eventData.moveDir)
        {
            case MoveDirection.Up:
                // Up and Left step to the previous child; Down and Right step to the next one,
                // following child order.
                Navigate(eventData, GetNext(m_up, true, false));
                break;
            case MoveDirection.Right:
                Navigate(eventData, GetNext(m_right, false, true));
                break;
            case MoveDirection.Down:
                Navigate(eventData, GetNext(m_down, true, true));
                break;
            case MoveDirection.Left:
                Navigate(eventData, GetNext(m_left, false, false));
                break;
        }
    }

    private void Navigate(AxisEventData eventData, Selectable sel)
    {
        if (sel != null && sel.IsActive())
        {
            eventData.selectedObject = sel.gameObject;
        }
    }

    private Selectable GetNext(Selectable defaultSelectable, bool vertical, bool next)
    {
        // Example: with m_vertical false, a Down move always returns m_down, because Down is a
        // vertical move.
        if (vertical != m_vertical || !TryGetSibling(next, out var sibling))
        {
            return defaultSelectable;
        }
        return sibling;
    }

    private bool TryGetSibling(bool next, out Selectable sibling)
    {
        var t = m_selectable.transform;
        // Climbs from the selectable to its ancestor that is a direct child of the container.
        // Reaching the root first means there is no sibling.
        while (t.parent != m_container)
        {
            t = t.parent;
            if (t == null)
            {
                sibling = null;
                return false;
            }
        }

        if (TryGetChild(t.GetSiblingIndex(), next, out var child) &&
            child.gameObject.TryGetComponentInChildren(out sibling))
        {
            return true;
        }
        sibling = null;
        return false;
    }

    private bool TryGetChild(int startIndex, bool next, out Transform child)
    {
        var change = next ? 1 : -1;
        var childCount = m_container.childCount;
        var index = startIndex + change;
        // Skips inactive children in the step direction and stops at either end without wrapping.
        while (index >= 0 && index < childCount)
        {
            child = m_container.GetChild(index);
            if (child.gameObject.activeSelf)
            {
                return true;
            }
            index += change;
        }
        child = null;
        return false;
    }
}
