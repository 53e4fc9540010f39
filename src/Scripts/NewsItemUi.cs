/*
 * Fills one news entry: it sets the title, clears earlier body children, and clones a template for
 * each body line.
 */
using TMPro;
using UnityEngine;

public class NewsItemUi : MonoBehaviour, ITemplateItem<NewsUi, NewsUi.Element>
{
	[NotNull] [SerializeField] private TextMeshProUGUI m_title;
	[NotNull] [SerializeField] private GameObject m_bodyContainer;
	[NotNull] [SerializeField] private TextMeshProUGUI m_textTemplate;
	[NotNull] [SerializeField] private WebImage m_imageTemplate;

	public NewsUi Context { get; private set; }
	public NewsUi.Element Data { get; private set; }

	public void Set(NewsUi context, NewsUi.Element data)
	{
		this.Context = context;
		this.Data = data;

		m_title.text = data.Title;

		m_bodyContainer.transform.DestroyChildren();

		foreach (var line in data.Body)
		{
			if (line.StartsWith("http://") || line.StartsWith("https://"))
			{
				var item = Instantiate(m_imageTemplate, m_bodyContainer.transform);
				item.SetImageURL(line);
				// Clones are activated explicitly so they show even if the template itself is
				// inactive.
				item.gameObject.SetActive(true);
			}
			else
			{
				var item = Instantiate(m_textTemplate, m_bodyContainer.transform);
				item.text = line;
				item.gameObject.SetActive(true);
			}
		}
	}
}
