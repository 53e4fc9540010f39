/*
 * MonoBehaviour that clears its TextMeshPro text through each SetText overload with empty content.
 * It then registers itself as the text preprocessor, which replaces every "{{X}}" with fixed
 * sample text.
 */
using System.Text;
using TMPro;
using UnityEngine;

/// <summary>
/// ExecuteAlways makes Awake run in edit mode too.
/// </summary>
[ExecuteAlways]
public class TestPreProcessor : MonoBehaviour, ITextPreprocessor
{
	[NotNull, SerializeField] private TMP_Text m_text;

	private void Awake()
	{
		m_text.text = "";
		
		m_text.SetText(("").ToCharArray());
		m_text.SetText(new StringBuilder());
		m_text.SetText(string.Empty);
		m_text.SetText(string.Empty, 1f);
		m_text.SetText(("").ToCharArray(), 0, 0);
		m_text.SetText(string.Empty, 1f, 2f);
		m_text.SetText(string.Empty, 1f, 2f, 3f);
		m_text.SetText(string.Empty, 1f, 2f, 3f, 4f);
		m_text.SetText(string.Empty, 1f, 2f, 3f, 4f, 5f);
		m_text.SetText(string.Empty, 1f, 2f, 3f, 4f, 5f, 6f);
		m_text.SetText(string.Empty, 1f, 2f, 3f, 4f, 5f, 6f, 7f);
		m_text.SetText(string.Empty, 1f, 2f, 3f, 4f, 5f, 6f, 7f, 8f);

		m_text.textPreprocessor = this;
	}

	public string PreprocessText(string text)
	{
		return text.Replace("{{X}}", "Some input text");
	}
}
