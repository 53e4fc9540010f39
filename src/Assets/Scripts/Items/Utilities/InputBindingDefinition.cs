/*
 * Asset mapping Input System binding paths to localized display names, a TextMeshPro sprite name
 * and a mask image for UI prompts. Elements are serialized as an array and indexed into a
 * case-insensitive dictionary. The dictionary is rebuilt after localization or when Elements is
 * set, and is otherwise built on first lookup. Editor context menu items append entries for every
 * control of a device layout, recursing into nested layouts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Layouts;

public class InputBindingDefinition : LocalizedScriptableObject
{
	[Serializable]
	public struct Element
	{
		[SerializeField, InputControl] public string BindingPath;
		[LocalizedStringFormat]
		public LocalizedString DisplayName;
		[LocalizedStringFormat]
		public LocalizedString ShortDisplayName;
		[TextMeshProSprite]
		public string SpriteName;
		public Sprite MaskImage;
	}

	[SerializeField] private Sprite m_image;
	[SerializeField] private Sprite m_linesImage;
	[SerializeField] private Element[] m_elements = EmptyArray<Element>.Value;
	private Dictionary<string, InputBindingDescription> m_lookup;

	public Sprite Image
	{
		get => m_image;
		set => m_image = value;
	}
	public Sprite LinesImage
	{
		get => m_linesImage;
		set => m_linesImage = value;
	}
	public ArrayReader<Element> Elements
	{
		get => m_elements;
		set
		{
			m_elements = value.ToArray();
			BuildLookup();
		}
	}

	protected override void Localize(LocalizationProcessor handler)
	{
		for (int i = 0; i < m_elements.Length; ++i)
		{
			handler.Process(ref m_elements[i].DisplayName);
			handler.Process(ref m_elements[i].ShortDisplayName);
		}
		BuildLookup();
	}

	/// <summary>
	/// Reuses the existing dictionary when there is one; a binding path listed twice keeps the
	/// later element's values.
	/// </summary>
	private void BuildLookup()
	{
		if (m_lookup == null)
		{
			// The comparer makes "<Gamepad>/buttonSouth" and "<gamepad>/ButtonSouth" find the same
			// entry.
			m_lookup = new Dictionary<string, InputBindingDescription>(m_elements.Length, StringComparer.OrdinalIgnoreCase);
		}
		else
		{
			m_lookup.Clear();
			m_lookup.EnsureCapacity(m_elements.Length);
		}

		foreach (var element in m_elements)
		{
			InputBindingDescription description;
			description.DisplayName = element.DisplayName;
			description.ShortDisplayName = element.ShortDisplayName;
			description.Sprite = element.SpriteName;
			description.MaskImage = element.MaskImage;
			m_lookup[element.BindingPath] = description;
		}
	}
	/// <summary>
	/// Builds the dictionary on first use; a path absent from the elements returns false.
	/// </summary>
	public bool TryGetDescription(string bindingPath, out InputBindingDescription description)
	{
		if (m_lookup == null)
		{
			BuildLookup();
		}
		return m_lookup.TryGetValue(bindingPath, out description);
	}

	#region Editor Support

	private void AddLayout(InputControlLayout layout)
	{
		var updated = new List<Element>(16);
		updated.AddRange(m_elements);
		AddControls($"<{layout.name}>", null, null, layout, updated);
		this.RecordUndo("Add Layout");
		m_elements = updated.ToArray();
	}
	private void AddControls(string basePath, string? baseName, string? baseShortName, InputControlLayout layout, List<Element> elements)
	{
		foreach (var control in layout.controls)
		{
			var path = basePath + "/" + control.name;
			var name = !string.IsNullOrEmpty(baseName) ? baseName + " " + control.displayName : control.displayName;
			var shortName = !string.IsNullOrEmpty(baseName) ? baseShortName + " " + control.shortDisplayName : control.shortDisplayName;
			elements.Add(CreateElement(path, name, shortName));

			// Controls that have a layout of their own, such as a stick, add their child controls
			// too, prefixed with this control's path and names.
			if (!string.IsNullOrEmpty(control.layout))
			{
				var nestedLayout = InputSystem.LoadLayout(control.layout);
				if (nestedLayout != null)
				{
					AddControls(path, name, shortName, nestedLayout, elements);
				}
			}
		}
	}
	private Element CreateElement(string path, string? displayName, string? shortName)
	{
		// For "<Gamepad>/leftStick/x" the device is "Gamepad" and the key segment is
		// "leftStick.x". A path with no control part, such as "<Mouse>", uses "button".
		var split = path.Split('/', 2, StringSplitOptions.RemoveEmptyEntries);
		var device = split[0].Trim('<', '>');
		var bindingPath = split.Length > 1 ? split[1].Replace('/', '.') : "button";

		// Keys use this asset's own name, giving "layout.<asset name>.leftStick.x.name", and
		// ".short" for the short form.
		return new Element {
			BindingPath = path,
			DisplayName = new LocalizedString("layout." + name + "." + bindingPath + ".name", displayName, "Name of the button / stick on the " + device),
			ShortDisplayName = new LocalizedString("layout." + name + "." + bindingPath + ".short", shortName, "Short name of the button / stick on the " + device)
		};
	}

	[ContextMenu("Add gamepad bindings")]
	private void AddGamepad()
	{
		AddLayout(InputSystem.LoadLayout<Gamepad>());
	}
	[ContextMenu("Add mouse bindings")]
	private void AddMouse()
	{
		AddLayout(InputSystem.LoadLayout<Mouse>());
	}
	#endregion
}
