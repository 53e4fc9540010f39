/*
 * Holds two input action references for other code to read.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerInputBuildTool : MonoBehaviour
{
    public InputActionReference SelectItem = null;

    public InputActionReference RotateDevice = null;
}
