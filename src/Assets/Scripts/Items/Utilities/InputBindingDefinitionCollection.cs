/*
 * Resolves an input binding to the text and icon shown for it by choosing a per-device
 * InputBindingDefinition. The binding's effective path is tested against the keyboard, mouse,
 * gamepad and joystick prefixes in that order. Gamepad and joystick first try a definition
 * registered for the current device's layout or one of its base layouts, then the generic one.
 * When no definition has an entry, names come from the connected device's control, then from the
 * binding's own display strings.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputBindingDefinitionCollection : LocalizedScriptableObject
{
	[Serializable]
	public struct Layout
	{
		[NotNull] public string LayoutName;
		[NotNull] public InputBindingDefinition Definition;
	}

	public enum DeviceType
	{
		None,
		Keyboard,
		Mouse,
		Gamepad,
		Joystick,
		Other,
	}

	[SerializeField] private InputBindingDefinition m_keyboard;
	[SerializeField] private InputBindingDefinition m_mouse;
	[SerializeField] private InputBindingDefinition m_gamepad;
	[SerializeField, Tooltip("Definitions for specific gamepad layouts (Eg. PS4 controller)")] private Layout[] m_gamepadLayouts = EmptyArray<Layout>.Value;
	[SerializeField] private InputBindingDefinition m_joystick;
	[SerializeField, Tooltip("Definitions for specific joystick layouts")] private Layout[] m_joystickLayouts = EmptyArray<Layout>.Value;

	/// <summary>
	/// Returns false only for an empty effective path; any other path gets a description, with a
	/// null layout when no device prefix matched.
	/// </summary>
	public bool TryGetDescription(in InputBinding binding, out InputBindingDefinition layout, out InputBindingDescription description, out DeviceType deviceType)
	{
		var path = binding.effectivePath;
		if (string.IsNullOrEmpty(path))
		{
			description = default;
			deviceType = DeviceType.None;
			layout = null;
			return false;
		}

		// The keyboard is handled separately. After the full path fails, the keyboard definition
		// is searched again by the key's display name, so entries can be keyed by the key's label.
		if (TryParseControl(path, "<Keyboard>/", Keyboard.current, out var control))
		{
			if (m_keyboard == null || !m_keyboard.TryGetDescription(path, out description))
			{
				// control is null when no keyboard is connected or the path names no child of it;
				// in that case the binding's own display strings are used.
				if (control == null)
				{
					GetDefaultDescription(binding, out description);
				}
				else if (m_keyboard == null || !m_keyboard.TryGetDescription(control.displayName, out description))
				{
					description.DisplayName = control.displayName;
					description.ShortDisplayName = control.shortDisplayName ?? description.DisplayName;
					description.Sprite = null;
					description.MaskImage = null;
				}
			}

			deviceType = DeviceType.Keyboard;
			layout = m_keyboard;
			return true;
		}

		if (TryGetDescription(binding, path, "<Mouse>/", Mouse.current, m_mouse, ArrayReader<Layout>.Empty, out layout, out description))
		{
			deviceType = DeviceType.Mouse;
			return true;
		}

		if (TryGetDescription(binding, path, "<Gamepad>/", Gamepad.current, m_gamepad, m_gamepadLayouts, out layout, out description))
		{
			deviceType = DeviceType.Gamepad;
			return true;
		}

		if (TryGetDescription(binding, path, "<Joystick>/", Joystick.current, m_joystick, m_joystickLayouts, out layout, out description))
		{
			deviceType = DeviceType.Joystick;
			return true;
		}

		GetDefaultDescription(binding, out description);
		deviceType = DeviceType.Other;
		layout = null;
		return true;
	}

	/// <summary>
	/// Once the prefix matches, this always returns true. It tries in turn the layout-specific
	/// definition, the default definition, the device's matching control and finally the binding's
	/// display strings.
	/// </summary>
	private bool TryGetDescription(in InputBinding binding, string path, string prefix, InputDevice? device, InputBindingDefinition defaultLayout, ArrayReader<Layout> layouts, out InputBindingDefinition layout, out InputBindingDescription description)
	{
		if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
		{
			layout = null;
			description = default;
			return false;
		}
		if (device != null && TryGetSpecificLayout(device.layout, layouts, out layout))
		{
			if (layout.TryGetDescription(path, out description))
			{
				return true;
			}
		}
		if (defaultLayout != null && defaultLayout.TryGetDescription(path, out description))
		{
			layout = defaultLayout;
			return true;
		}
		// prefix.Length skips "<Gamepad>/" and the like, so only the control part of the path is
		// looked up on the device.
		if (device != null && device.TryFindChild(path, prefix.Length, out var control))
		{
			layout = defaultLayout;
			description.DisplayName = control.displayName;
			description.ShortDisplayName = control.shortDisplayName;
			description.Sprite = null;
			description.MaskImage = null;
			return true;
		}
		layout = defaultLayout;
		GetDefaultDescription(binding, out description);
		return true;
	}

	public InputBindingDefinition GetLayout(DeviceType deviceType)
	{
		switch (deviceType)
		{
			case DeviceType.Keyboard: return m_keyboard;
			case DeviceType.Mouse: return m_mouse;
			case DeviceType.Gamepad:
				// Gamepad.current may be null, in which case the generic gamepad definition is
				// returned.
				if (!TryGetSpecificLayout(Gamepad.current?.layout, m_gamepadLayouts, out var gamepadDefinition))
				{
					gamepadDefinition = m_gamepad;
				}
				return gamepadDefinition;
			case DeviceType.Joystick:
				if (!TryGetSpecificLayout(Joystick.current?.layout, m_joystickLayouts, out var joystickDefinition))
				{
					joystickDefinition = m_joystick;
				}
				return joystickDefinition;
			default: return null;
		}
	}

	/// <summary>
	/// Walks up the layout inheritance chain, so a device whose exact layout has no entry uses the
	/// entry of its nearest base layout. A null layout, as when there is no current device, returns
	/// false.
	/// </summary>
	private bool TryGetSpecificLayout(string? deviceLayout, ArrayReader<Layout> layouts, out InputBindingDefinition definition)
	{
		while (deviceLayout != null)
		{
			foreach (var layout in layouts)
			{
				if (deviceLayout.Equals(layout.LayoutName, StringComparison.OrdinalIgnoreCase))
				{
					definition = layout.Definition;
					return true;
				}
			}
			deviceLayout = InputSystem.GetNameOfBaseLayout(deviceLayout);
		}
		definition = null;
		return false;
	}

	private static void GetDefaultDescription(in InputBinding binding, out InputBindingDescription description)
	{
		description.DisplayName = binding.ToDisplayString();
		description.ShortDisplayName = binding.ToDisplayString(InputBinding.DisplayStringOptions.DontUseShortDisplayNames);
		description.Sprite = null;
		description.MaskImage = null;
	}

	/// <summary>
	/// Returns true on any prefix match even when no control is found, so the caller commits to
	/// this device type.
	/// </summary>
	private static bool TryParseControl(string path, string prefix, InputDevice? device, out InputControl? control)
	{
		if (path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
		{
			control = device != null ? InputControlPath.TryFindChild(device, path, prefix.Length) : null;
			return true;
		}
		control = null;
		return false;
	}

	protected override void Localize(LocalizationProcessor handler)
	{
	}
}
