/*
 * Asset that wraps an Input System action with a localized name, a description and per-part names
 * for the action's composite bindings. Composite parts are matched to the action's bindings by
 * part name, ignoring case, both when looking them up and when validating. The editor buttons
 * rebuild the part list from the action's composite bindings. They also regenerate localization
 * keys from the asset name, so renaming the asset and rerunning SetupLocalization changes the
 * keys.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

public class InputActionDefinition : Definition
{
	private const string CompositeNameId = "input.action.{0}.name.{1}";
	private const string CompositeNameComment = "Name of input action composite part - {0} {1}";
	private const string CompositeDescriptionId = "input.action.{0}.description.{1}";
	private const string CompositeDescriptionComment = "Description of input action composite part - {0} {1}";

	[NotNull, SerializeField] private InputActionReference m_action;
	[SerializeField, LocalizedStringFormat("input.action.{0}.name", "Name of input action - {0}"), Tooltip("Name of input action")]
	private LocalizedString m_name = LocalizedString.Null;
	[SerializeField, LocalizedStringFormat("input.action.{0}.description", "Description of input action - {0}", 5), Tooltip("Description of input action")]
	private LocalizedString m_description = LocalizedString.Null;
	[SerializeField, FormerlySerializedAs("m_compositeNames")] private CompositePart[] m_compositeParts = EmptyArray<CompositePart>.Value;

	public InputAction Action
	{
		get => m_action.action;
	}
	public InputActionReference ActionReference
	{
		get => m_action;
		set => m_action = value;
	}
	public string Name
	{
		get => m_name.Text;
	}
	public string Description
	{
		get => m_description.Text;
	}
	public ArrayReader<CompositePart> CompositeParts
	{
		get => m_compositeParts;
		set => m_compositeParts = value.ToArray();
	}
	public LocalizedString NameLocalization
	{
		get => m_name;
		set => m_name = value;
	}
	public LocalizedString DescriptionLocalization
	{
		get => m_description;
		set => m_description = value;
	}

	protected override void Localize(LocalizationProcessor handler)
	{
		handler.Process(ref m_name);
		handler.Process(ref m_description);

		for (int i = 0; i < m_compositeParts.Length; ++i)
		{
			handler.Process(ref m_compositeParts[i].Name);
		}
	}

	public bool TryGetCompositePart(string part, out string name, out string description)
	{
		if (TryGetCompositeIndex(part, out int index))
		{
			ref var composite = ref m_compositeParts[index];
			name = composite.Name;
			description = composite.Description;
			return true;
		}
		name = default;
		description = default;
		return false;
	}
	/// <summary>
	/// Returns the first part whose Part equals the given name ignoring case. When none does, it
	/// returns false with an index of -1.
	/// </summary>
	public bool TryGetCompositeIndex(string part, out int compositeIndex)
	{
		for (int i = 0; i < m_compositeParts.Length; ++i)
		{
			if (string.Equals(part, m_compositeParts[i].Part, StringComparison.OrdinalIgnoreCase))
			{
				compositeIndex = i;
				return true;
			}
		}
		compositeIndex = -1;
		return false;
	}

	[Validate]
	private ValidationErrors ValidateComposites()
	{
		var result = ValidationErrors.None;
		var action = Action;
		// Reports one error for every composite binding with no matching part, so a part name used
		// by several composites can be reported more than once; non-composite bindings are
		// skipped.
		foreach (var binding in action.bindings)
		{
			if (binding.isPartOfComposite && !TryGetCompositeIndex(binding.name, out var index))
			{
				result += "Composite part " + action.name + "." + binding.name + " is missing in InputActionDefinition " + name;
			}
		}
		return result;
	}

	#region Editor Support

	[Serializable]
	public struct CompositePart
	{
		[NotNull, FormerlySerializedAs("CompositePart")] public string Part;
		[LocalizedStringFormat]
		public LocalizedString Name;
		[LocalizedStringFormat]
		public LocalizedString Description;
	}

	[Button(ButtonFlags.Editor)]
	public void SetupLocalization()
	{
		GenerateLocalizationInfo();
		// Composite keys are built from the asset's name, so asset "Move" with part "up" gives
		// "input.action.Move.name.up".
		SetupCompositeLocalization(ref m_compositeParts, name);
		this.SetDirty();
	}
	[Button(ButtonFlags.Editor)]
	public void SetupComposite()
	{
		// Each distinct composite part name from the action's bindings becomes one entry; Distinct
		// here is case-sensitive, while later matching ignores case.
		var composites = Action.bindings.Where(s => s.isPartOfComposite).Select(s => s.name).Distinct().ToArray();
		SetupCompositeParts(composites);
	}
	private void SetupCompositeParts(params string[] partNames)
	{
		// Undo is recorded before the array is resized so the editor can restore the previous part
		// list.
		this.RecordCompleteUndo("SetupCompositeParts");

		// using previously defined names, keep localization
		var previous = m_compositeParts.ToArray();

		// resize without touching elements
		Array.Resize(ref m_compositeParts, partNames.Length);
		// Parts already present keep their stored localization. Parts not named in partNames are
		// dropped, and new ones start with only Part set.
		for (int i = 0; i < partNames.Length; i++)
		{
			var name = partNames[i];
			var previousIndex = Array.FindIndex(previous, s => s.Part.Equals(name, StringComparison.OrdinalIgnoreCase));
			m_compositeParts[i] = previousIndex >= 0 ? previous[previousIndex] : new CompositePart { Part = name };
		}
		// generate missing keys
		SetupCompositeLocalization(ref m_compositeParts, this.name);
		this.SetDirty();
	}
	/// <summary>
	/// Rewrites every part's key and translator comment from the asset name and part name. The
	/// existing original and current text are carried over, so edited strings survive a rename.
	/// </summary>
	private static void SetupCompositeLocalization(ref CompositePart[] parts, string objectName)
	{
		for (int i = 0; i < parts.Length; i++)
		{
			ref var part = ref parts[i];
			part.Name = new LocalizedString(
				string.Format(CompositeNameId, objectName, part.Part),
				part.Name.OriginalText,
				string.Format(CompositeNameComment, objectName, part.Part),
				part.Name.Text
			);
			part.Description = new LocalizedString(
				string.Format(CompositeDescriptionId, objectName, part.Part),
				part.Description.OriginalText,
				string.Format(CompositeDescriptionComment, objectName, part.Part),
				part.Description.Text
			);
		}
	}

	#endregion
}
