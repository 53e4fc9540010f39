/*
 * Sets a Text to a title built from the grid item of the nearest parent UiContext, refreshing on
 * enable and on inspector edits, also in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ModuleTitle : MonoBehaviour
{
	public Text Text;
	[TextArea(3, 10)] public string TitleFormat = "{0} - WindowName";
	[TextArea(3, 10)] public string TitleEmptyText = "WindowName";
	private UiContext m_context;

	private void Awake()
	{
		m_context = GetComponentInParent<UiContext>();
	}

	private void OnEnable()
	{
		Refresh();
	}

	private void OnValidate()
	{
		Refresh();
	}

	private void Refresh()
	{
		if (isActiveAndEnabled)
		{
			var title = FindTitle();
			// Without an item name, the fixed TitleEmptyText is shown instead of formatting
			// TitleFormat.
			Text.text = title != null ? string.Format(TitleFormat, title) : TitleEmptyText;
		}
	}

	private string FindTitle()
	{
		if (m_context.Context != null && m_context.Context.TryGetComponentSafe(out GridModule grid) && grid.Item != null)
		{
			return grid.Item.Name;
		}

		return null;
	}
}
