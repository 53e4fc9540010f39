/*
 * Editor-authored definition of a quest task's display data: localized texts, icon settings,
 * flags, HUD marker settings and ordered argument formatters. Read-only getters expose the values.
 * The Localization properties give read/write access to the raw LocalizedString fields. Localize
 * hands the texts to the localization processor, and two inspector buttons regenerate localization
 * info.
 */
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

[CreateAssetMenu(menuName = "Quests/Task description")]
public class TaskDescription : Definition
{
	/// <summary>
	/// Name, ShortName and Description convert the localized fields to strings implicitly; the
	/// Localization properties expose the fields themselves.
	/// </summary>
	public string Name => m_name;
	public string ShortName => m_shortName;
	public string Description => m_description;

	public Sprite Icon => m_icon;
	public TaskIconSource IconOverride => m_iconOverride;

	public TaskFlags Flags => m_flags;

	public HudMarkerElement ElementPrefab => m_elementPrefab;
	public string MarkerId => m_markerId;
	public float Priority => m_priority;
	public float MaxDistance => m_maxDistance;

	public LocalizedString NameLocalization { get => m_name; set => m_name = value; }
	public LocalizedString ShortNameLocalization { get => m_shortName; set => m_shortName = value; }
	public LocalizedString DescriptionLocalization { get => m_description; set => m_description = value; }

	public ArrayReader<TaskArgumentFormatter> Formatters => m_formatters;

#pragma warning disable 0649, 0414
	[SerializeField, Tooltip("UI Name")]
	[LocalizedStringFormat("task.{0}.name", "Task name", false)]
	LocalizedString m_name = LocalizedString.Null;

	[SerializeField, Tooltip("Short name for HUD, can be empty")]
	[LocalizedStringFormat("task.{0}.shortName", "Task short name, used on HUD markers", false)]
	LocalizedString m_shortName = LocalizedString.Empty;
	
	[SerializeField, Tooltip("UI Description")]
	[LocalizedStringFormat("task.{0}.desc", "Task description", 9, false)]
	LocalizedString m_description = LocalizedString.Null;
	
	[SerializeField, Tooltip("Default UI icon")]
	Sprite m_icon;

	[SerializeField, Tooltip("Override UI icon by using icon from")]
	TaskIconSource m_iconOverride;

	[SerializeField, Tooltip("Task flags")]
	TaskFlags m_flags;

	[SerializeField, Tooltip("Marker element prefab")]
	HudMarkerElement m_elementPrefab;

	[SerializeField, Tooltip("Id of the marker within GameObjectMarkers on target object, use star for AABB center")]
	string m_markerId;

	[SerializeField, Tooltip("Marker priority")]
	float m_priority = 10;

	[SerializeField, Tooltip("Max marker distance")]
	float m_maxDistance = 10000f;

	[NotNull, SerializeField, Tooltip("Formatters for task arguments, evaluated in order. Default formatter is used when no formatter accepts the argument.")]
	TaskArgumentFormatter[] m_formatters = EmptyArray<TaskArgumentFormatter>.Value;
#pragma warning restore 0649, 0414

	/// <summary>
	/// Only the three text fields are localized; the icon, flags and marker settings are not.
	/// </summary>
	protected override void Localize(LocalizationProcessor handler)
	{
		handler.Process(ref m_name);
		handler.Process(ref m_shortName);
		handler.Process(ref m_description);
	}

	[Button]
	[FixedSpace(6f)]
	protected void GenerateMain()
	{
		// Unlike GenerateAll, this clears the short name after generating and marks the asset
		// dirty so the editor saves the change.
		GenerateLocalizationInfo();
		// Hide short name for most of the tasks
		m_shortName = LocalizedString.Empty;
		EditorUtils.SetDirty(this);
	}

	[Button]
	[FlexibleSpace]
	protected void GenerateAll()
	{
		// Regenerates localization info without clearing the short name or marking the asset
		// dirty.
		GenerateLocalizationInfo();
	}
}
