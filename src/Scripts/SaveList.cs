/*
 * Builds the save-game button list in the editor and at runtime: Refresh takes SavedGame.Saves,
 * drops the default slot names unless m_includeDefault is set, orders the names and hands them to
 * EnsureItems. Setup, this class's ITemplateInitializer<string> member, binds a button to a
 * SavedGame by name. Submitting a name in the optional input field writes a new save and rebuilds
 * the list.
 */
using System;
using System.IO;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
public class SaveList : MonoBehaviour, ITemplateInitializer<string>
{
    private const string OrderingId = "SaveList.Ordering";

    // Save 1-12, autosaves, quicksave:
    // [18/10/2023] Manually updated with the number of default slots
    private static readonly string[] m_defaultSaves = Enumerable.Range(1, 15 /* 12 + 2 + 1*/).Select(s => SaveLoadButton.GetSlotName(s, 12, 2)).ToArray();

	[SerializeField]
	[NotNull]
	private RectTransform m_container;

	[SerializeField]
	[NotNull]
	private Scrollbar m_scrollbar;

	[SerializeField]
	private TMPro.TMP_InputField m_input;

	[SerializeField]
	[Tooltip("Include default saves: Save 1-12, Autosaves, Quicksave")]
	private bool m_includeDefault;

	private void OnValidate()
	{
		// Re-validate whole list when something has changed.
		if (!gameObject.IsPrefabOrPreviewScene())
		{
			this.DelayCall(s => {
				s.Refresh();
			});
		}
	}

	private void Awake()
	{
		if (m_input != null)
		{
			m_input.onValidateInput += OnValidateInput;
			m_input.onSubmit.AddListener(OnNewSave);
		}
	}

	private void OnEnable()
	{
		Refresh();
	}

	/// <summary>
	/// Updates the list based on the existing saves.
	/// </summary>
	[Button(ButtonFlags.PlayMode | ButtonFlags.Edit)]
	public void Refresh()
	{
		var saves = SavedGame.Saves.Filtered(s => m_includeDefault || !m_defaultSaves.Contains(s));
		// An unset key reads as 0, so the list keeps the Saves order until SortByDate stores 1.
		if (PlayerPrefs.GetInt(OrderingId) == 0)
		{
			this.EnsureItems(m_container.gameObject, default, saves.GetEnumerator(), HideFlags.DontSave);
		}
		else
		{
			Comparison<string> comparer = (saveA, saveB) => {
				var a = new SavedGame(saveA);
				var b = new SavedGame(saveB);

				// Comparing b to a sorts newest first: a save written later than another is placed
				// before it. Each comparison builds two SavedGame objects from the names.
				return b.LastWrite.CompareTo(a.LastWrite);
			};

			var array = saves.ToArray();
			Array.Sort(array, comparer);

			this.EnsureItems(m_container.gameObject, default, array.GetArrayEnumerator(), HideFlags.DontSave);
		}
	}

	[Button(ButtonFlags.PlayMode | ButtonFlags.Edit)]
	public void RefreshTemplates()
	{
		m_container.gameObject.Destroy(HideFlags.DontSave);
		Refresh();
	}

	public void SortAlphabetically()
	{
		PlayerPrefs.SetInt(OrderingId, 0);
		Refresh();
		m_scrollbar.value = 1f;
	}

	public void SortByDate()
	{
		PlayerPrefs.SetInt(OrderingId, 1);
		Refresh();
		m_scrollbar.value = 1f;
	}

	public void Setup(GameObject instance, string saveName)
	{
		var ui = instance.GetComponent<SaveLoadButton>();

		// Only refresh it when the name changes.
		bool refresh = ui.Save.Name != saveName;
		if (refresh)
		{
			ui.SetData(new SavedGame(saveName), saveName);
			ui.gameObject.SetActive(true);
		}
	}

	public void SaveNew()
	{
		if (m_input != null)
		{
			OnNewSave(m_input.text);
		}
	}

	private char OnValidateInput(string text, int charIndex, char addedChar)
	{
		// Returning '\0' tells the input field to drop the typed character, so names cannot
		// contain characters invalid in file names.
		return Path.GetInvalidFileNameChars().Contains(addedChar) ? '\0' : addedChar;
	}

	private void OnNewSave(string saveName)
	{
		// Both callers reach this only when m_input is set, and an empty name is ignored and
		// leaves the field as it is.
		if (!string.IsNullOrEmpty(saveName))
		{
			m_input.text = string.Empty;
			var save = new SavedGame(saveName);
			save.Save();
			Refresh();
		}
	}
}
