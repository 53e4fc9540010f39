/*
 * Shows build and version information in a text field, laid out by a localizable format string.
 * Awake reads build details from a version.txt file, if there is one. UpdateText fills up to
 * twelve placeholders from those details, the application version, fixed labels and Steam values.
 * It runs on enable and again whenever localization changes the format.
 */
using System.IO;
using TMPro;
using UnityEngine;

public class VersionText : LocalizedBehaviour
{
	[NotNull, SerializeField, Tooltip("Localized string id, use single dot '.' to explicitly prevent localization")] private string m_id;
	[NotNull, SerializeField] private string m_format = "{0} ({1})";
	[NotNull, SerializeField, Tooltip("Comment for translators")] private string m_comment;
	[NotNull, SerializeField] private TextMeshProUGUI m_text;

	private const string c_shippingLabel = "Shipping";
	
	private static readonly char[] m_trim = { ' ', ',' };

	private string m_localizedFormat;

	private string m_vcsHash = string.Empty;
	private string m_buildDesc = string.Empty;
	private string m_buildPlatforms = string.Empty;
	private string m_buildMode = string.Empty;
	private string m_buildBranch = string.Empty;
	private string m_buildCounter = string.Empty;
	
	private void Reset()
	{
		TryGetComponent(out m_text);
	}

	protected override void Awake()
	{
		base.Awake();

		var file = GetVersionFile();
		if (file != null && File.Exists(file))
		{
			// The file's first line is skipped; the next six fill the fields, with string.Empty
			// passed as the fallback.
			var lines = File.ReadAllLines(file);
			m_vcsHash = lines.At(1, string.Empty);
			m_buildDesc = lines.At(2, string.Empty);
			m_buildPlatforms = lines.At(3, string.Empty);
			m_buildMode = lines.At(4, string.Empty);
			m_buildBranch = lines.At(5, string.Empty);
			m_buildCounter = lines.At(6, string.Empty);
		}
	}

	private void OnEnable()
	{
		UpdateText();
	}

	private string GetVersionFile()
	{
		// In the Windows editor, dataPath is the Assets folder, so the file is looked for two
		// levels up. Elsewhere it is looked for one level above the data folder.
		if (Application.platform == RuntimePlatform.WindowsEditor)
		{
			return Application.dataPath + "/../../version.txt";
		}
		
		return Application.dataPath + "/../version.txt";
	}

	private void UpdateText()
	{
		// The localized format replaces m_format once Localize supplies one. A format may use any
		// subset of {0} to {11}.
		m_text.text = string.Format(
			m_localizedFormat ?? m_format,
			// {0}
			Application.version,
			// {1}
			"EarlyAccess",
			// {2}
			"Release, MONO: NetStandard20",
			// {3}
			c_shippingLabel.Trim(m_trim),
			// {4}
			Steam.BranchName,
			// {5}
			m_vcsHash,
			// {6}
			m_buildDesc,
			// {7}
			m_buildPlatforms,
			// {8}
			Steam.BuildId,
			// {9}
			m_buildMode,
			// {10}
			m_buildBranch,
			// {11}
			m_buildCounter);
	}

	protected override void Localize(LocalizationProcessor handler)
	{
		if (handler.Process(m_id, m_format, m_comment, ref m_localizedFormat))
		{
			UpdateText();
		}
	}
}
