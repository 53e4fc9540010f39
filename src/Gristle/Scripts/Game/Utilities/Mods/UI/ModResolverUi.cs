/*
 * Shows the progress of a ModResolver run for a list of mod ids and lets the user restart with the
 * result or continue unchanged. BeginResolve creates the resolver and resets state. Update polls
 * the resolver each frame, builds the new ModConfig once when it finishes, and redraws the status
 * text and buttons through UpdateResolverState. Disabling or destroying the object disposes the
 * resolver, so a screen hidden mid-resolve needs a new BeginResolve.
 */
using Steamworks;
using System;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModResolverUi : MonoBehaviour
{
	[NotNull, SerializeField] private TMP_Text m_resolveText = null;
	[NotNull, SerializeField] private Button m_resolveRestart = null;
	[NotNull, SerializeField] private Button m_continue = null;
	[SerializeField] private UiScreen m_editSaveScreen = null;

	private ModResolver m_resolver = null;
	private string m_commandLineArguments;
	private Action m_unchangedAction = null;
	private bool m_autoRestart = false;
	/// <summary>
	/// Cleared and refilled on every frame instead of building a new string.
	/// </summary>
	private StringBuilder m_tmpText = new StringBuilder(1024);

	// Private save
	private SavedGame m_savedGame = default;
	private DataGameSettings m_settings = default;

	/// <summary>
	/// Set once when the resolver finishes. Together with m_modsChanged, it decides which button is
	/// shown.
	/// </summary>
	private bool m_finished = false;
	private bool m_modsChanged = false;
	private ModConfig m_newConfig = default;

	public string CommandLineArguments => m_commandLineArguments;
	public bool AutoRestart { get => m_autoRestart; set => m_autoRestart = value; }

	private void OnDestroy ()
	{
		if (m_resolver != null)
		{
			m_resolver.Dispose();
			m_resolver = null;
		}
	}

	private void OnEnable ()
	{
		m_continue.gameObject.SetActive(false);
		m_resolveRestart.gameObject.SetActive(true);
		m_resolveRestart.interactable = false;
	}

	private void OnDisable ()
	{
		if (m_resolver != null)
		{
			m_resolver.Dispose();
			m_resolver = null;
		}
	}

	private void Update ()
	{
		if (m_resolver != null)
		{
			// The m_finished guard makes the config be built and compared only once per resolve.
			if (m_resolver.HasFinished && !m_finished)
			{
				m_finished = true;
				// Mods with warning-level errors, as defined by CanLoadMod, are still included in
				// the new configuration.
				m_newConfig = ModConfig.Create(m_resolver.Results
					.Where(s => CanLoadMod(s))
					.Select(s => new ModConfig.Element(s.Id, s.Version, s.Title, s.RequiredOnClients))
					.ToArray());
				m_modsChanged = !ModManager.Configuration.IsEqual(m_newConfig);
			}

			UpdateResolverState();

			// Auto-restart fires as soon as resolving ends without errors. SaveAndRestart
			// deactivates the object, whose OnDisable disposes the resolver, so this runs only
			// once.
			if (m_autoRestart && m_resolver.HasFinished && !m_resolver.HasErrors)
			{
				SaveAndRestart();
			}
		}
	}

	public void SetSavedGame (SavedGame savedGame, DataGameSettings settings)
	{
		m_savedGame = savedGame;
		m_settings = settings;
	}

	public void EditMods ()
	{
		if (m_editSaveScreen != null)
		{
			var editSave = (EditSaveSettingsUi)MainMenuManager.Instance.Open(m_editSaveScreen).GetComponent<EditSaveSettingsUi>();
			editSave.SetSavedGame(m_savedGame, m_settings);
			editSave.EditMods();
		}
	}

	/// <summary>
	/// Any previous resolver is disposed, and every per-run field is reset so that Update
	/// recomputes the result.
	/// </summary>
	public void BeginResolve (System.Collections.Generic.IReadOnlyList<ModId> mods, string commandLineArguments, Action modsUnchangedAction)
	{
		if (m_resolver != null)
		{
			m_resolver.Dispose();
		}

		m_commandLineArguments = commandLineArguments;
		m_unchangedAction = modsUnchangedAction;
		m_newConfig = default;
		m_finished = false;
		m_modsChanged = false;
		m_resolver = new ModResolver(mods);
	}

	public void Continue ()
	{
		gameObject.SetActive(false);
		m_unchangedAction?.Invoke();
	}

	public void SaveAndRestart ()
	{
		// Calls made before resolving finishes are ignored.
		if (m_resolver != null && m_resolver.HasFinished)
		{
			ModManager.RestartWithConfiguration(m_newConfig, m_commandLineArguments);
			gameObject.SetActive(false);
		}
	}

	private bool CanLoadMod (ModResolver.ModData mod)
	{
		// These four errors count as warnings: the mod still loads and is shown with WARNING
		// rather than ERROR.
		return mod.Error == ModLoadError.None ||
				mod.Error == ModLoadError.WrongVersion ||
				mod.Error == ModLoadError.CyclicDependencyBroken ||
				mod.Error == ModLoadError.SteamDependencyLoadFailed;
	}

	private void UpdateResolverState ()
	{
		m_tmpText.Clear();

		// Before finishing, the partial per-mod data is shown instead of the final results.
		var mods = m_resolver.HasFinished ? (System.Collections.Generic.IEnumerable<ModResolver.ModData>)m_resolver.Results : m_resolver.IntermediateData.Values;
		foreach (var item in mods)
		{
			bool canLoadMod = CanLoadMod(item);

			var title = string.IsNullOrEmpty(item.Title) ? item.Id.ToString() : item.Title;
			if (!canLoadMod)
			{
				// Mods that cannot load are shown struck through with TMP rich-text tags.
				m_tmpText.Append("<s>");
			}
			m_tmpText.Append(title);
			if (!canLoadMod)
			{
				m_tmpText.Append("</s>");
			}
			m_tmpText.Append(":    ");

			if (!item.Id.IsLocal)
			{
				var state = (EItemState)SteamUGC.GetItemState(item.Id);
				// The flag names have their prefix removed, so combined flags print as a
				// comma-separated list of short names.
				m_tmpText.Append(state.ToString().Replace("k_EItemState", string.Empty));

				if ((state & EItemState.k_EItemStateDownloading) != 0 &&
					SteamUGC.GetItemDownloadInfo(new PublishedFileId_t(item.Id.Id), out var downloaded, out var total))
				{
					// The size is the total download, not the part done. A total of 3145728 bytes
					// with 1572864 downloaded gives 3 MB and 50.
					float downloadedMB = (float)total / 1024f / 1024f;
					float downloadedPct = (float)downloaded / (float)total;

					m_tmpText.Append(" ").Concat(downloadedMB, 1u).Append(" MB, ")
						.Concat(downloadedPct * 100f, 0u).Append("%");
				}
			}
			else
			{
				m_tmpText.Append("Local");
			}

			if (m_resolver.PendingDependencies.Contains(item.Id))
			{
				m_tmpText.Append(", loading dependencies");
			}

			if (item.Error != ModLoadError.None)
			{
				m_tmpText.Append(canLoadMod ? ", WARNING: " : ", ERROR: ").Append(item.Error.ToString());
			}

			m_tmpText.AppendLine();
		}

		if (!m_finished)
		{
			m_tmpText.AppendLine().Append("...in progress...");
		}
		else
		{
			m_tmpText.AppendLine().Append(m_modsChanged ? "Finished" : "Finished (no change)");
		}

		// Continue appears only when resolving is finished with no change. Otherwise the restart
		// button is shown, and it is clickable only once resolving has finished.
		bool showContinue = m_finished && !m_modsChanged;
		m_continue.gameObject.SetActive(showContinue);
		m_resolveRestart.gameObject.SetActive(!showContinue);
		m_resolveRestart.interactable = m_finished;

		m_resolveText.SetText(m_tmpText);
	}
}
