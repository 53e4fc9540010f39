/*
 * A slider whose directional moves change the value by its own serialized step, but only along its
 * axis and only when no selectable lies in that direction. In every other case the move goes to
 * the base Slider. The axis and the reversal come from the slider's direction.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SliderCustom : Slider
{
    /// <summary>
    /// Holds the field name as text through nameof, so renaming the field keeps it correct.
    /// </summary>
    public const string StepSizePropertyName = nameof(m_stepSize);

    [SerializeField]
    private float m_stepSize = 1;

    protected bool IsVertical => direction == Direction.BottomToTop || direction == Direction.TopToBottom;
    protected bool IsHorizontal => !IsVertical;
    protected bool ReverseValue => direction == Direction.RightToLeft || direction == Direction.TopToBottom;

    protected float StepSize { get { return m_stepSize; } set { m_stepSize = value; } }

    public override void OnMove(AxisEventData eventData)
    {
        // Inactive or non-interactable sliders keep the base behaviour unchanged.
        if (!IsActive() || !IsInteractable())
        {
            base.OnMove(eventData);
            return;
        }

        switch (eventData.moveDir)
        {
            // Decrement like slow move would do
            case MoveDirection.Left:
                // Set clamps to min/max and, with true, raises onValueChanged. Example:
                // RightToLeft, value 5, step 1: Left sees ReverseValue, so it sets 6, which moves
                // the handle toward the left end.
                if (IsHorizontal && FindSelectableOnLeft() == null)
                    Set(ReverseValue ? value + StepSize : value - StepSize, true);
                else base.OnMove(eventData);
                break;
            
            // Increment like slow move would do
            case MoveDirection.Right: 
                if (IsHorizontal && FindSelectableOnRight() == null)
                    Set(ReverseValue ? value - StepSize : value + StepSize, true);
                else base.OnMove(eventData);
                break;

            // Increment like slow move would do
            case MoveDirection.Up:
                // Up raises the value on BottomToTop and lowers it on TopToBottom; on a horizontal
                // slider it falls through to the base.
                if (IsVertical && FindSelectableOnUp() == null)
                    Set(ReverseValue ? value - StepSize : value + StepSize, true);
                else base.OnMove(eventData);
                break;


            // Decrement like slow move would do
            case MoveDirection.Down:
                if (IsVertical && FindSelectableOnDown() == null)
                    Set(ReverseValue ? value + StepSize : value - StepSize, true);
                else base.OnMove(eventData);
                break;
        }
    }
}
