using Rock.Arrays;
using Rock.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Main menu disconnected UI
/// </summary>
public class DisconnectedUi : MonoBehaviour, ILocalizable
{
	/// <summary>
	/// Format of debug text, arguments: 0 - error code, 1 - error text
	/// </summary>
	[SerializeField, Tooltip("Format of debug text, arguments: 0 - error code, 1 - error text")]
	private LocalizedString m_debugFormat = "Disconnect code {0}: {1}";
	
	/// <summary>
	/// Screen UI controller
	/// </summary>
	[SerializeField, NotNull]
	private UiScreen m_uiScreen = null!;

	/// <summary>
	/// Title displayed by default
	/// </summary>
	[SerializeField, NotNull]
	private GameObject m_defaultTitle = null!;

	/// <summary>
	/// Text displayed by default
	/// </summary>
	[SerializeField, NotNull]
	private GameObject m_defaultText = null!;

	/// <summary>
	/// Text box for debug disconnected text
	/// </summary>
	[SerializeField]
	private TMP_Text m_debugText;

	/// <summary>
	/// Disconnect text elements listed by disconnect reason
	/// </summary>
	[SerializeField, ReorderableList(SingleLine = true)]
	private ReasonElement[] m_reasonElements = EmptyArray<ReasonElement>.Value;

	/// <summary>
	/// Disconnect text elements listed by error
	/// </summary>
	[SerializeField, ReorderableList(SingleLine = true)]
	private ErrorElement[] m_errorElements = EmptyArray<ErrorElement>.Value;

	/// <summary>
	/// Screen UI controller
	/// </summary>
	public UiScreen Screen => m_uiScreen;

	/// <summary>
	/// Error element
	/// </summary>
	[System.Serializable]
	public struct ErrorElement
	{
		/// <summary>
		/// Error
		/// </summary>
		public int Error;

		/// <summary>
		/// Title element
		/// </summary>
		public GameObject Title;

		/// <summary>
		/// Text element
		/// </summary>
		public GameObject Text;
	}

	/// <summary>
	/// Reason element
	/// </summary>
	[System.Serializable]
	public struct ReasonElement
	{
		/// <summary>
		/// Reason
		/// </summary>
		public DisconnectReason Reason;

		/// <summary>
		/// Title element
		/// </summary>
		public GameObject Title;

		/// <summary>
		/// Text element
		/// </summary>
		public GameObject Text;
	}

	/// <summary>
	/// A reason equal to byte.MaxValue (255) marks an error disconnect. Text is then picked by
	/// m_endReason from m_errorElements, and the debug line shows m_desc instead of the reason's
	/// name.
	/// </summary>
	private DisconnectReason m_reason;
	private int m_endReason;
	private string m_desc;

	/// <summary>
	/// On awake
	/// </summary>
	private void Awake() => LocalizationManager.Localize(this);

	/// <summary>
	/// Set displayed reason
	/// </summary>
	/// <param name="reason"></param>
	public void SetReason(DisconnectReason reason, int endReason, string desc)
	{
		// All three values must be stored before UpdateTexts, since both the element lookup and
		// the debug line read them.
		m_reason = reason;
		m_endReason = endReason;
		m_desc = desc;
		UpdateTexts();
	}

	/// <summary>
	/// Display texts of present reason
	/// </summary>
	private void UpdateTexts()
	{
		// Always yields non-null objects. It falls back to the default title and text when nothing
		// matches.
		FindElement(out GameObject title, out GameObject text);

		// Disable other elements
		foreach (var reasonElement in m_reasonElements)
		{
			// Slots may be left empty, so they are null-checked. An object shared with the chosen
			// pair stays on.
			if (reasonElement.Title != title && reasonElement.Title != null)
			{
				reasonElement.Title.SetActive(false);
			}
			
			if (reasonElement.Text != text && reasonElement.Text != null)
			{
				reasonElement.Text.SetActive(false);
			}
		}
		
		foreach (var errorElement in m_errorElements)
		{
			if (errorElement.Title != title && errorElement.Title != null)
			{
				errorElement.Title.SetActive(false);
			}
			
			if (errorElement.Text != text && errorElement.Text != null)
			{
				errorElement.Text.SetActive(false);
			}
		}
		
		// The defaults are not null-checked because they are required and serve as the fallback
		// pair.
		if (m_defaultTitle != title)
		{
			m_defaultTitle.SetActive(false);
		}

		if (m_defaultText != text)
		{
			m_defaultText.SetActive(false);
		}
		
		// Activated after the loops, so the chosen pair ends up on even if the defaults were
		// chosen.
		title.SetActive(true);
		text.SetActive(true);

		if (m_debugText != null)
		{
			// An error disconnect has no meaningful reason name, so the stored description is
			// shown instead.
			string debugReason = (int)m_reason == byte.MaxValue
				? m_desc
				: m_reason.ToString();
			m_debugText.SetTextFormat(m_debugFormat.Text, m_endReason.ToString(), debugReason);
		}
	}

	/// <summary>
	/// Find element to display
	/// </summary>
	/// <param name="title"></param>
	/// <param name="text"></param>
	private void FindElement(out GameObject title, out GameObject text)
	{
		// These are the values returned when no entry matches the reason or error code.
		title = m_defaultTitle;
		text = m_defaultText;
		
		if ((int)m_reason != byte.MaxValue)
		{
			// The first matching entry wins, and later duplicates are never shown.
			foreach (var reasonElement in m_reasonElements)
			{
				if (reasonElement.Reason == m_reason)
				{
					// The title and text fall back to the defaults independently, so an entry may
					// set only one of them.
					title = reasonElement.Title != null ? reasonElement.Title : m_defaultTitle;
					text = reasonElement.Text != null ? reasonElement.Text : m_defaultText;
					return;
				}
			}
		}
		else
		{
			foreach (var errorElement in m_errorElements)
			{
				// Error entries are matched against the end reason code, not the reason.
				if (errorElement.Error == m_endReason)
				{
					title = errorElement.Title != null ? errorElement.Title : m_defaultTitle;
					text = errorElement.Text != null ? errorElement.Text : m_defaultText;
					return;
				}
			}
		}
	}

	/// <inheritdoc />
	void ILocalizable.Localize(LocalizationProcessor handler) => handler.Process(ref m_debugFormat);
}
