/*
 * Lets left and right navigation nudge a PullSlider. Each move changes the value by
 * m_dragPixelsPerEvent pixels' worth of drag, at the step for the current value. For example,
 * value 100 with ratio 0.01 gives 1 per pixel, times 10 = 10.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PullSliderByNavigation : MonoBehaviour, IMoveHandler
{
    [NotNull, SerializeField]
    private PullSlider m_slider;
    [SerializeField]
    private float m_dragPixelsPerEvent = 10;
    public float MoveAmount => m_slider.CalculateDragAmountPerPixel(m_slider.value) * m_dragPixelsPerEvent;
    private void Reset()
    {
        // When the component is added in the editor, takes the slider from the same GameObject.
        TryGetComponent(out m_slider);
    }
    public void OnMove(AxisEventData eventData)
    {
        if (m_slider.IsActive() && m_slider.IsInteractable())
        {
            // Up and Down fall through and leave the value unchanged.
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    // Goes through the value setter, so onValueChanged fires when the value
                    // changes.
                    m_slider.value -= MoveAmount;
                    break;
                case MoveDirection.Right:
                    m_slider.value += MoveAmount;
                    break;
            }
        }
    }
}
