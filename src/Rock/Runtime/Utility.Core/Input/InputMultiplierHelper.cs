using UnityEngine;

/// <summary>
/// Common utility for getting currently held input action multiplier.
/// </summary>
public static class InputMultiplierHelper
{
    /// <summary>
    /// Evaluate currently held input action multiplier about by Shift and Ctrl.
    /// </summary>
    public static int GetMultiplier(int shiftAmount = 5, int ctrlAmount = 20)
    {
        int multiplier = 1;
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            multiplier *= shiftAmount;
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            multiplier *= ctrlAmount;
        return multiplier;
    }
}
