/*
 * Asset grouping input action definitions under a localized title for the options screen. Only the
 * title is localized here, and Title yields its text through LocalizedString's conversion to
 * string.
 */
using UnityEngine;

public class InputGroupDefinition : LocalizedScriptableObject
{
	[SerializeField, LocalizedStringFormat("input.group.{0}.title", "Title of the input control group in options (movement, interaction, toolbar...)"), Tooltip("Title of the input binding group")]
	private LocalizedString m_title = LocalizedString.Null;
	[NotNull, SerializeField] private InputActionDefinition[] m_inputActions = EmptyArray<InputActionDefinition>.Value;

	public string Title
	{
		get => m_title;
	}
	public LocalizedString TitleLocalization
	{
		get => m_title;
	}
	public ArrayReader<InputActionDefinition> Actions
	{
		get => m_inputActions;
	}

	protected override void Localize(LocalizationProcessor handler)
	{
		handler.Process(ref m_title);
	}
}
