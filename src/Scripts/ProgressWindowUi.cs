/*
 * Drives a progress window: the Title, Description and Progress setters store their values and
 * push them into whichever text, slider and fill-image references are assigned. Hide fades the
 * canvas group out in a coroutine and then deactivates the object, and Show cancels any fade still
 * running.
 */
using System.Collections;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class ProgressWindowUi : LocalizedBehaviour
{
	[SerializeField]
	private TextMeshProUGUI m_title;

	[SerializeField]
	private TextMeshProUGUI m_description;

	[SerializeField]
	private TextMeshProUGUI m_progressText;

	[SerializeField]
	private Slider m_progressBar;

	[SerializeField]
	private Image m_progressImage;

	[SerializeField]
	[LocalizedStringFormat(".", "-")]
	private LocalizedString m_progressTextFormat = "{0:0} %";

	[SerializeField]
	private float m_formatNumberMultiplier = 100.0f;

	[SerializeField]
	private CanvasGroup m_group;

	public float FadeOutLength = 0.5f;

	private string m_titleText = string.Empty;

	private string m_descriptionText = string.Empty;

	private float m_progress;

	public string Title
	{
		get
		{
			return m_titleText;
		}
		set
		{
			m_titleText = value;
			UpdateTitle();
		}
	}

	public string Description
	{
		get
		{
			return m_descriptionText;
		}
		set
		{
			m_descriptionText = value;
			UpdateDescription();
		}
	}

	public float Progress
	{
		get
		{
			return m_progress;
		}
		set
		{
			m_progress = value;
			UpdateProgress();
		}
	}

	public TextMeshProUGUI TitleText => m_title;

	public TextMeshProUGUI DescriptionText => m_description;

	public void Show()
	{
		StopAllCoroutines();

		if (m_group != null)
		{
			m_group.alpha = 1f;
		}

		gameObject.SetActive(true);
	}

	public void Hide()
	{
		// StartCoroutine needs an active, enabled behaviour, so on an inactive or destroyed window
		// Hide does nothing.
		if (this != null && isActiveAndEnabled)
		{
			StopAllCoroutines();
			StartCoroutine(FadeOut());
		}
	}

	private IEnumerator FadeOut()
	{
		if (m_group != null)
		{
			while (m_group.alpha > 0f)
			{
				// Each frame removes deltaTime/FadeOutLength of alpha, so with the default 0.5 the
				// group reaches zero after about half a second of frames.
				m_group.alpha -= Time.deltaTime / FadeOutLength;
				yield return null;
			}
			// Alpha is restored before deactivation so the next Show, or a plain SetActive(true),
			// starts opaque.
			m_group.alpha = 1f;
		}

		gameObject.SetActive(false);
	}

	private void UpdateTitle()
	{
		if (m_title != null)
		{
			m_title.text = m_titleText;
		}
	}

	private void UpdateDescription()
	{
		if (m_description != null)
		{
			m_description.text = m_descriptionText;
		}
	}

	private void UpdateProgress()
	{
		if (m_progressBar != null)
		{
			m_progressBar.normalizedValue = m_progress;
		}

		if (m_progressImage != null)
		{
			m_progressImage.fillAmount = m_progress;
		}

		if (m_progressText != null)
		{
			// The raw 0 to 1 progress is scaled for display: 0.426 times the default multiplier
			// 100 gives 42.6, which the default "{0:0} %" format rounds to "43 %".
			m_progressText.text = string.Format(m_progressTextFormat, m_progress * m_formatNumberMultiplier);
		}
	}

	protected override void Localize(LocalizationProcessor handler)
	{
		handler.Process(ref m_progressTextFormat);
	}
}
