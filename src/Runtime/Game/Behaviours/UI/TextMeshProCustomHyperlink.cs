/*
 * Lets a link run a configured UnityEvent instead of opening a URL. The clicked link's ID is
 * matched case-insensitively against m_links, the first match wins, and an unmatched ID does
 * nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class TextMeshProCustomHyperlink : TextMeshProHyperlinks
{
	[SerializeField] private Element[] m_links = EmptyArray<Element>.Value;

	public override void OpenLink(TMPro.TMP_LinkInfo linkInfo)
	{
		string linkId = linkInfo.GetLinkID();
		
		foreach (Element element in m_links)
		{
			if (element.LinkId.Equals(linkId, StringComparison.OrdinalIgnoreCase))
			{
				element.Action.Invoke();
				return;
			}
		}
	}

	[Serializable]
	public struct Element
	{
		public string LinkId;
		public UnityEvent Action;
	}
}
