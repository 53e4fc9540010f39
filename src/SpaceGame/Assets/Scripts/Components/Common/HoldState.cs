/*
 * Tracks one action's press time to tell a short press from a hold. Update returns Press on
 * release before holdDuration has passed, and Hold once while it is still held past that time.
 * After a Hold it returns nothing until the button is released.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public struct HoldState
{
    /// <summary>
    /// 0 means idle, a positive value is the unscaled time the press began, and -1 means Hold
    /// already fired and release is awaited.
    /// </summary>
    private double m_timePressed;

    public enum Result
    {
        None,
        Press,
        Hold,
    }

    /// <summary>
    /// Zero unless a press is being timed.
    /// </summary>
    public float Duration => m_timePressed > 0.0 ? (float)(Time.unscaledTimeAsDouble - m_timePressed) : 0.0f;

    public float GetProgress(float holdDuration) => Mathf.Clamp01(Duration / holdDuration);

    public Result Update(InputAction action, float holdDuration)
    {
        if (action.IsPressed())
        {
            // A button already down when timing would start is never timed, because it was not
            // pressed this frame.
            if (m_timePressed == 0.0 && action.WasPressedThisFrame())
            {
                m_timePressed = Time.unscaledTimeAsDouble;
            }
            else if (m_timePressed > 0.0 && Time.unscaledTimeAsDouble - m_timePressed > holdDuration)
            {
                m_timePressed = -1;
                return Result.Hold;
            }

            return Result.None;
        }

        if (m_timePressed > 0.0)
        {
            m_timePressed = 0;
            return Result.Press;
        }

        // Releasing after a Hold lands here and returns None.
        m_timePressed = 0;
        return Result.None;
    }
}
