/*
 * Input processor that scales 2D look input by the mouse sensitivity option. The option is read on
 * every call, so changes apply at once.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Processors;

public class MouseLookProcessor : InputProcessor<Vector2>
{
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	private static void Initialize()
	{
		InputSystem.RegisterProcessor<MouseLookProcessor>();
	}

	public override Vector2 Process(Vector2 value, InputControl control)
	{
		return value * Options.Instance.MouseSensitivity.Value;
	}
}
