/*
 * Turns a raw controller look vector into camera input: removes input inside the dead zone,
 * rescales the rest to a 0 to 1 length between the zone's Min and Max, then multiplies by the
 * camera sensitivity option.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>Controller look processor applying dead zone and camera sensitivity</summary>
public class ControllerLookProcessor : InputProcessor<Vector2>
{
    /// <summary>Processor initializer</summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
    private static void Initialize()
    {
        InputSystem.RegisterProcessor<ControllerLookProcessor>();
    }

    /// <summary>Process value</summary>
    public override Vector2 Process(Vector2 value, InputControl control)
    {
        return ApplyDeadZone(value, Options.Instance.ControllerDeadZone.OrDefault()) * Options.Instance.CameraSensitivity.Value;
    }

    /// <summary>Apply the dead zone</summary>
    public static Vector2 ApplyDeadZone(Vector2 value, DeadZone deadZone)
    {     
        // When Min is not below Max the zone has no valid range to rescale across, so input passes
        // through unchanged.
        if (deadZone.Min >= deadZone.Max)
            return value;

        float magnitude = value.magnitude;
        // The zero check keeps the later division by magnitude safe even when Min is negative.
        // Example: Min 0.2, Max 0.8 and magnitude 0.5 give 0.3 / 0.6 = 0.5, so direction is kept
        // and length becomes 0.5.
        if (magnitude <= deadZone.Min || magnitude == 0f)
            return Vector2.zero;
        else
            return Mathf.Clamp01((magnitude - deadZone.Min) / (deadZone.Max - deadZone.Min)) / magnitude * value;
    }
}
