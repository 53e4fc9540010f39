/*
 * Shows one WorkshopItem as a list row with its title, description and preview, falling back to
 * placeholder text when values are missing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI element representing a workshop item.
/// </summary>
public class WorkshopItemUi : MonoBehaviour, ITemplateItem<WorkshopItemListUi, WorkshopItem>
{
	[NotNull, SerializeField] private TMP_Text m_title = null;
	[NotNull, SerializeField] private TMP_Text m_description = null;
	[NotNull, SerializeField] private RawImage m_preview = null;

	private WorkshopItem m_data;

	public WorkshopItem Data => m_data;

	public virtual void Set (WorkshopItemListUi context, WorkshopItem data)
	{
		m_data = data;

		m_title.text = data.Title ?? "- no title -";
		// Local mods always show a fixed marker instead of their description.
		m_description.text = data.IsLocal ? "-- LOCAL MOD --" : data.Description ?? "- no description -";

		m_preview.texture = data.Preview;
		// With no texture, the image becomes fully transparent, so no empty box is drawn.
		m_preview.color = m_preview.texture != null ? Color.white : new Color(0f, 0f, 0f, 0f);
	}
}
