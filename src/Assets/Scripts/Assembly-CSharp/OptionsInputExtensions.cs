/*
 * Extension methods on Options that change one part of the input settings at a time. Each setter
 * reads the current MouseSensitivity, CameraSensitivity or ControllerDeadZone value, derives a new
 * value through one of its With methods and assigns the result back to the property. Mouse and
 * look settings follow the same pattern but touch separate properties, so changing one never
 * alters the other. SetControllerDeadZone is the one setter that ignores the current value and
 * builds a new DeadZone from both bounds.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;
using Application = UnityEngine.Device.Application;

public static class OptionsInputExtensions
{
    public static void SetMouseSensitivity(this Options options, Vector2 sensitivity)
    {
        // The Vector2 is split into its x and y components, passed in that order.
        options.MouseSensitivity = options.MouseSensitivity.WithSensitivity(sensitivity.x, sensitivity.y);
    }

    public static void SetMouseInvertX(this Options options, bool invertX)
    {
        options.MouseSensitivity = options.MouseSensitivity.WithInvertX(invertX);
    }

    public static void SetMouseInvertY(this Options options, bool invertY)
    {
        options.MouseSensitivity = options.MouseSensitivity.WithInvertY(invertY);
    }

    /// <summary>
    /// Look settings write CameraSensitivity, leaving MouseSensitivity unchanged.
    /// </summary>
    public static void SetLookSensitivity(this Options options, Vector2 sensitivity)
    {
        options.CameraSensitivity = options.CameraSensitivity.WithSensitivity(sensitivity.x, sensitivity.y);
    }

    public static void SetLookInvertX(this Options options, bool invertX)
    {
        options.CameraSensitivity = options.CameraSensitivity.WithInvertX(invertX);
    }

    public static void SetLookInvertY(this Options options, bool invertY)
    {
        options.CameraSensitivity = options.CameraSensitivity.WithInvertY(invertY);
    }

    public static void SetControllerDeadZoneMin(this Options options, float deadZoneMin)
    {
        options.ControllerDeadZone = options.ControllerDeadZone.WithMin(deadZoneMin);
    }

    public static void SetControllerDeadZoneMax(this Options options, float deadZoneMax)
    {
        options.ControllerDeadZone = options.ControllerDeadZone.WithMax(deadZoneMax);
    }

    /// <summary>
    /// Passes one value to WithMinMax, unlike the two setters above that change a single bound.
    /// </summary>
    public static void SetControllerDeadZoneMinMax(this Options options, float deadZone)
    {
        options.ControllerDeadZone = options.ControllerDeadZone.WithMinMax(deadZone);
    }

    /// <summary>
    /// Replaces the whole dead zone rather than deriving it from the current one.
    /// </summary>
    public static void SetControllerDeadZone(this Options options, float deadZoneMin, float deadZoneMax)
    {
        options.ControllerDeadZone = new DeadZone(deadZoneMin, deadZoneMax);
    }
}
