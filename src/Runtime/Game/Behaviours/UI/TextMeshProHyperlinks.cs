/*
 * Makes link tags in a TextMeshProUGUI clickable. Pointer events track hover and press, Update
 * recolors the hovered link's vertices and plays UI sounds, and clicks pass the hit link to
 * OpenLink, which subclasses override. Original vertex colors are saved in m_colorBackup when a
 * link is highlighted. RestoreColors writes them back on a hover change, on pointer exit and on
 * disable.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextMeshProHyperlinks : MonoBehaviour,
									 IPointerClickHandler,
									 IPointerEnterHandler,
									 IPointerExitHandler,
									 IPointerDownHandler,
									 IPointerUpHandler
{
	[SerializeField] private CursorData m_cursor;
	[SerializeField] private Color m_hoverColor = Color.white;
	private TextMeshProUGUI m_text;
	/// <summary>
	/// Indexes into textInfo.linkInfo; -1 means no link.
	/// </summary>
	private int m_hoverIndex = -1;
	private int m_downIndex = -1;
	private bool m_hasPointer;
	/// <summary>
	/// Each entry is (mesh index, vertex index, original color) for one recolored vertex. A
	/// capacity of 128 covers 32 visible characters of four vertices each before the list grows.
	/// </summary>
	private List<Triple<int, int, Color32>> m_colorBackup = new List<Triple<int, int, Color32>>(128);

	private void Awake()
	{
		m_text = GetComponent<TextMeshProUGUI>();
	}

	private void OnDisable()
	{
		RestoreColors();
	}

	private void Update()
	{
		if (m_hasPointer)
		{
			// While a press is held, the pressed link stays highlighted even if the pointer leaves
			// it. Otherwise the link under the mouse is hit-tested, with a null camera.
			int hoverIndex = (m_downIndex >= 0)
				? m_downIndex
				: TMP_TextUtilities.FindIntersectingLink(m_text, Input.mousePosition, null);

			// The highlight changes only when the index changes, so the enter sound plays once per
			// newly hovered link.
			if (m_hoverIndex != hoverIndex)
			{
				RestoreColors();

				m_hoverIndex = hoverIndex;

				if (m_hoverIndex != -1)
				{
					UiAudioManager.Play(UiAudioManager.Definition.ButtonEnter);
					SetLinkToColor(m_hoverIndex, m_hoverColor);
				}
			}
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		int index = TMP_TextUtilities.FindIntersectingLink(m_text, Input.mousePosition, eventData.pressEventCamera);
		if (index != -1)
		{
			TMP_LinkInfo linkInfo = m_text.textInfo.linkInfo[index];
			OpenLink(linkInfo);
		}
	}

	/// <summary>
	/// By default, the link ID is passed to Application.OpenURL.
	/// </summary>
	public virtual void OpenLink(TMP_LinkInfo linkInfo) => Application.OpenURL(linkInfo.GetLinkID());

	public void OnPointerDown(PointerEventData eventData)
	{
		m_downIndex = TMP_TextUtilities.FindIntersectingLink(m_text, Input.mousePosition, eventData.pressEventCamera);
		if (m_downIndex != -1)
		{
			UiAudioManager.Play(UiAudioManager.Definition.ButtonDown);
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (m_downIndex != -1)
		{
			UiAudioManager.Play(UiAudioManager.Definition.ButtonUp);
			// Clearing the press lets Update go back to hit-testing.
			m_downIndex = -1;
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		m_hasPointer = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		RestoreColors();

		m_hoverIndex = -1;
		m_hasPointer = false;
	}

	private void SetLinkToColor(int linkIndex, Color32 color)
	{
		// Apply cursor
		if (m_cursor != null)
		{
			CursorData.Apply(m_cursor);
		}

		TMP_LinkInfo linkInfo = m_text.textInfo.linkInfo[linkIndex];

		// Each visible character is a quad of four vertices starting at vertexIndex in the mesh of
		// its material. Invisible characters have no quad and are skipped.
		for (int i = 0; i < linkInfo.linkTextLength; i++)
		{
			int characterIndex = linkInfo.linkTextfirstCharacterIndex + i;

			var character = m_text.textInfo.characterInfo[characterIndex];
			int meshIndex = character.materialReferenceIndex;
			int vertexIndex = character.vertexIndex;

			Color32[] vertexColors = m_text.textInfo.meshInfo[meshIndex].colors32;

			if (character.isVisible)
			{
				m_colorBackup.Add(new Triple<int, int, Color32>(meshIndex, vertexIndex + 0, vertexColors[vertexIndex + 0]));
				m_colorBackup.Add(new Triple<int, int, Color32>(meshIndex, vertexIndex + 1, vertexColors[vertexIndex + 1]));
				m_colorBackup.Add(new Triple<int, int, Color32>(meshIndex, vertexIndex + 2, vertexColors[vertexIndex + 2]));
				m_colorBackup.Add(new Triple<int, int, Color32>(meshIndex, vertexIndex + 3, vertexColors[vertexIndex + 3]));

				vertexColors[vertexIndex + 0] = color;
				vertexColors[vertexIndex + 1] = color;
				vertexColors[vertexIndex + 2] = color;
				vertexColors[vertexIndex + 3] = color;
			}
		}

		// Pushes the edited colors to the rendered mesh.
		m_text.UpdateVertexData();
	}

	private void RestoreColors()
	{
		CursorData.Apply(null);

		// Writes back every saved color, then empties the backup so a later call restores no stale
		// vertices.
		foreach (var kvp in m_colorBackup)
		{
			m_text.textInfo.meshInfo[kvp.Item1].colors32[kvp.Item2] = kvp.Item3;
		}

		m_colorBackup.Clear();
		m_text.UpdateVertexData();
	}
}
