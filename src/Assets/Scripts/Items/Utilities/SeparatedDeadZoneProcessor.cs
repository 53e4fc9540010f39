/*
 * Input processor that applies the controller dead zone option to each stick axis separately,
 * rescaling the live range to 0..1.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Processors;

public class SeparatedDeadZoneProcessor : InputProcessor<Vector2>
{
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	private static void Initialize()
	{
		InputSystem.RegisterProcessor<SeparatedDeadZoneProcessor>();
	}

	public override Vector2 Process(Vector2 value, InputControl control)
	{
		var deadZone = Options.Instance.ControllerDeadZone.OrDefault();
		value.x = ApplyDeadZone(value.x, deadZone);
		value.y = ApplyDeadZone(value.y, deadZone);
		return value;
	}

	public static float ApplyDeadZone(float value, DeadZone deadZone)
	{
		if (deadZone.Min >= deadZone.Max)
		{
			return value;
		}
		var absoluteValue = Mathf.Abs(value);
		if (absoluteValue < deadZone.Min)
		{
			return 0;
		}
		if (absoluteValue > deadZone.Max)
		{
			return Mathf.Sign(value);
		}
		// With Min 0.2 and Max 0.9, -0.55 maps to -(0.35 / 0.7) = -0.5. Values past Max clamp to
		// ±1, and Min >= Max leaves the input unchanged.
		return Mathf.Sign(value) * ((absoluteValue - deadZone.Min) / (deadZone.Max - deadZone.Min));
	}
}
