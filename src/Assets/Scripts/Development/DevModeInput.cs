/*
 * Flips DevMode.Enabled on the frame Period goes down while left Shift, left Control and left Alt
 * are all held.
 */
using UnityEngine;

public static class DevModeInput
{
    public static void HandleInput()
    {
        if (Input.GetKeyDown(KeyCode.Period) && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftAlt))
        {
            DevMode.Enabled = !DevMode.Enabled;
        }
    }
}
