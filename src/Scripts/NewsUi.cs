/*
 * Shows the news list and an error line from the shared News cache. On enable it starts a download
 * if nothing is loaded, and Update polls until a result arrives, then builds the list once per
 * Refresh. Content is split into entries on "===", each made of a title line and its non-empty
 * trimmed body lines.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class NewsUi : MonoBehaviour
{
	public struct Element
	{
		public string Title;
		public List<string> Body;
	}

	[NotNull] [SerializeField] private TextMeshProUGUI m_errorText;
	[NotNull] [SerializeField] private GameObject m_itemContainer;
	[NotNull] [SerializeField] private NewsItemUi m_itemTemplate;

	private bool m_hasContent;

	private void OnEnable()
	{
		// Dev mode changes trigger a new download, so dev-only entries can appear or disappear.
		DevMode.Changed += Refresh;

		if (!News.IsLoaded)
		{
			News.Refresh();
		}
		else
		{
			SetNews(News.Content, News.Error);
		}
	}

	private void OnDisable()
	{
		DevMode.Changed -= Refresh;
	}

	private void Update()
	{
		if (!m_hasContent && News.IsLoaded)
		{
			SetNews(News.Content, News.Error);
		}
	}

	[Button(ButtonFlags.ExecuteInEditMode | ButtonFlags.InEditMode | ButtonFlags.InPlayMode)]
	public void Refresh()
	{
		m_hasContent = false;
		News.Refresh();
	}

	private void SetNews(string content, string error)
	{
		m_hasContent = true;
		SetContent(content);
		SetError(error);
	}

	private void SetError(string error)
	{
		// A null or empty error hides the text object entirely.
		m_errorText.gameObject.SetActive(!string.IsNullOrEmpty(error));
		m_errorText.text = "Error\r\n" + error;
	}

	private void SetContent(string content)
	{
		if (string.IsNullOrEmpty(content))
		{
			m_itemContainer.transform.DestroyChildren();
			return;
		}

		var elements = new List<Element>();
		var elementsOld = new List<Element>();

		foreach (var item in content.Split(new[] { "===" }, StringSplitOptions.RemoveEmptyEntries))
		{
			var lines = item.Trim().Replace("\r", "").Split('\n');

			if (lines.Length > 0)
			{
				var element = default(Element);

				element.Title = lines.At(0, null);
				element.Body = new List<string>();

				for (int i = 1; i < lines.Length; i++)
				{
					var line = lines[i].Trim();
					if (line != string.Empty)
					{
						element.Body.Add(line);
					}
				}

				// Titles starting with '-' are shown only in dev mode, with the dash removed.
				if (element.Title.StartsWith("-"))
				{
					if (DevMode.Enabled)
					{
						element.Title = element.Title.Substring(1);
					}
					else
					{
						continue;
					}
				}

				// Entries marked '*' are always listed, and of the unmarked ones only the first is
				// appended after them; for example titles *A, B, *C, D yield A, C, B.
				if (element.Title.StartsWith("*"))
				{
					element.Title = element.Title.Substring(1);
					elements.Add(element);
				}
				else
				{
					elementsOld.Add(element);
				}
			}
		}

		if (elementsOld.Count > 0)
		{
			elements.Add(elementsOld[0]);
		}

		TemplateCollection.Ensure(m_itemContainer, m_itemTemplate, this, elements.GetEnumerator(),
			HideFlags.DontSave);
	}
}
