using System;
using System.Collections.Generic;
using Rock.Arrays;
using Rock.Pooling;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Components for custom game setup screen
/// </summary>
public class CustomSettings : MonoBehaviour
{
	/// <summary>
	/// Profile dropdown
	/// </summary>
	[SerializeField, NotNull]
	private TMP_Dropdown m_profileDropdown = null!;

	/// <summary>
	/// Are tutorials enabled?
	/// </summary>
	[SerializeField, NotNull]
	private Toggle m_tutorials = null!;

	/// <summary>
	/// Harder drillships?
	/// </summary>
	[SerializeField, NotNull]
	private Toggle m_harderDrillships = null!;

	/// <summary>
	/// Slider and stored frequency convert through this value, each the inverse of the other. With
	/// 25 minutes, frequency 1 gives slider 25, and slider 50 gives frequency 0.5.
	/// </summary>
	[SerializeField]
	private int m_defaultEruptionMinutes = 25;

	/// <summary>
	/// Eruption frequency slider
	/// </summary>
	[SerializeField, NotNull]
	private Slider m_eruptionFrequency = null!;

	/// <summary>
	/// Deposit richness slider
	/// </summary>
	[SerializeField, NotNull]
	private Slider m_depositRichness = null!;

	/// <summary>
	/// Damage player takes slider
	/// </summary>
	[SerializeField, NotNull]
	private Slider m_playerIncomingDamage = null!;

	/// <summary>
	/// Damage cogs and turrets takes slider
	/// </summary>
	[SerializeField, NotNull]
	private Slider m_cogIncomingDamage = null!;

	/// <summary>
	/// Default profile
	/// </summary>
	[SerializeField, NotNull]
	private GameSettingsProfile m_defaultProfile = null!;

	/// <summary>
	/// Multiplayer only startup settings
	/// </summary>
	[SerializeField]
	private StartupSettings m_startupSettings = default;

	/// <summary>
	/// Additional cog settings
	/// </summary>
	[SerializeField]
	private AdvancedCogSettings m_advancedCustomCogSettings = default;

	/// <summary>
	/// Start game object that gets enabled by this menu
	/// </summary>
	[SerializeField]
	private GameObject m_startGameTrigger = default;

	public StartupSettings StartupSettings => m_startupSettings;

	/// <summary>
	/// Same order as the dropdown options, so a dropdown index is an index into this array.
	/// </summary>
	private GameSettingsProfile[] m_profiles = EmptyArray<GameSettingsProfile>.Value;

	/// <summary>
	/// On awake
	/// </summary>
	private void Awake()
	{
		// Must be filled before ResetSettings, which maps the default profile's id to a dropdown
		// index.
		m_profiles = GlobalConfig<GameProfilesConfig>.Value.Profiles.ToArray();

		List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

		foreach (GameSettingsProfile profile in m_profiles)
		{
			options.Add(new TMP_Dropdown.OptionData(profile.Name));
		}

		m_profileDropdown.options = options;
		// Gives -1 when the default profile is not in the config.
		m_profileDropdown.value = Array.IndexOf(m_profiles, m_defaultProfile);

		ResetSettings();
	}

	/// <summary>
	/// Reset all settings to the defaults
	/// </summary>
	public void ResetSettings()
	{
		LoadSettings(m_defaultProfile.Settings, m_defaultProfile.AssetId);
		
		if (m_startupSettings != null)
		{
			m_startupSettings.ResetSettings();
		}
	}

	/// <summary>
	/// Create current settings object
	/// </summary>
	/// <returns></returns>
	public GameSettings CreateGameSettings()
	{
		GameSettings settings = new GameSettings();
		settings.OriginalVersion = Application.version;

		SaveSettings(settings);

		return settings;
	}

	/// <summary>
	/// Load settings from settings object
	/// </summary>
	/// <param name="settings"></param>
	/// <param name="originalProfile"></param>
	public void LoadSettings(GameSettings settings, GUID originalProfile)
	{
		// Sets the index without firing the dropdown's change callbacks. An id not in m_profiles
		// gives -1.
		m_profileDropdown.SetValueWithoutNotify(
			Array.IndexOf(m_profiles.Select(s => s.AssetId), originalProfile));

		m_playerIncomingDamage.value = settings.PlayerIncomingDamage;
		m_cogIncomingDamage.value = settings.EnemyIncomingDamage;
		m_depositRichness.value = settings.DepositRichness;
		m_tutorials.isOn = settings.Tutorial;
		// Any difficulty above 1 turns the toggle on. Saving writes back only 1 or 2, so a loaded
		// 3 is saved as 2.
		m_harderDrillships.isOn = settings.DrillshipDifficulty > 1;
		m_eruptionFrequency.value = m_defaultEruptionMinutes / settings.EruptionFrequency;

		if (m_advancedCustomCogSettings != null)
		{
			m_advancedCustomCogSettings.LoadSettings(settings);
		}
	}

	/// <summary>
	/// Save settings to settings object
	/// </summary>
	/// <param name="settings"></param>
	public void SaveSettings(GameSettings settings)
	{
		// An index with no profile, such as -1, stores the default GUID.
		settings.OriginalProfile = m_profiles.At(m_profileDropdown.value, null)?.AssetId ?? default;
		settings.PlayerIncomingDamage = m_playerIncomingDamage.value;
		settings.EnemyIncomingDamage = m_cogIncomingDamage.value;
		settings.DepositRichness = m_depositRichness.value;
		settings.Tutorial = m_tutorials.isOn;
		settings.DrillshipDifficulty = m_harderDrillships.isOn ? 2 : 1;
		settings.EruptionFrequency = m_defaultEruptionMinutes / m_eruptionFrequency.value;

		if (m_advancedCustomCogSettings != null)
		{
			m_advancedCustomCogSettings.SaveSettings(settings);
		}
	}

	/// <summary>
	/// Load the selected profile
	/// </summary>
	/// <param name="index"></param>
	public void LoadProfile(int index)
	{
		// Indexes without a profile, or a profile without settings, leave the menu unchanged.
		var profile = m_profiles.At(index, null);
		if (profile != null && profile.Settings != null)
		{
			LoadSettings(profile.Settings, profile.AssetId);
		}
	}

	/// <summary>
	/// Apply all current settings
	/// </summary>
	public void Apply()
	{
		// Set before the startup settings and Settings.Current apply.
		GameSettings.Current = CreateGameSettings();

		if (m_startupSettings != null)
		{
			m_startupSettings.Apply();
		}

		Settings.Current.Apply();
	}

	/// <summary>
	/// Apply settings and start the game when dependencies are met
	/// </summary>
	public void TryStartGame()
	{
		// Without startup settings there is no dependency check, and the game always starts.
		if (m_startupSettings == null || m_startupSettings.CheckDependencies())
		{
			Apply();
			// Safe after Apply because CreateGameSettings built a new object, so resetting the
			// menu leaves GameSettings.Current unchanged.
			ResetSettings();
			m_startGameTrigger.SetActive(true);
		}
	}
}
