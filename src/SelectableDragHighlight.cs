using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SelectableDragHighlight : Selectable
{
    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);

        if (IsActive() && IsInteractable())
        {
            // We just want the highlight
            DoStateTransition(SelectionState.Highlighted, false);
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);

        // This transition isn't self-reverting, which if we want to emulate hovering over it, is okay
        DoStateTransition(SelectionState.Normal, false);
    }
}
