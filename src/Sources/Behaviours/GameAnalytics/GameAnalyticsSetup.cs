/*
 * Shows the early-access notice until SetAccepted stores the flag. When the analytics option is on
 * and no GameAnalytics object exists yet, it activates one and sets every build entry to the
 * application version. It then sets a custom user id on store builds, initializes the SDK and
 * reports mod usage as custom dimension 02. Later settings changes report the chosen profile as
 * dimension 01.
 */
using System.Linq;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Events;
using UnityEngine;

public class GameAnalyticsSetup : MonoBehaviour
{
	[SerializeField, NotNull]
	private GameObject m_analytics;

	[SerializeField, NotNull]
	private string m_prefsSetting = "EarlyAccessInfoAccepted";
	
	[SerializeField]
	private GameObject m_notification;

	private void Awake()
	{
		if (m_notification != null&& PlayerPrefs.GetInt(m_prefsSetting, 0) == 0)
		{
			m_notification.SetActive(true);
		}
		// The existing-object check keeps a second setup from initializing again.
		if (Options.Instance.Analytics && FindFirstObjectByType<GameAnalytics>() == null)
		{
			m_analytics.SetActive(true);
			var builds = GameAnalytics.SettingsGA.Build;
			for (var i = 0; i < builds.Count; i++)
			{
				builds[i] = Application.version;
			}

			if (!Application.isEditor && StorePlatform.Current == StorePlatform.Kind.Steam)
			{
				GameAnalytics.SetCustomId("steam_" + Steam.SteamUserId);	
			}

			GameAnalytics.Initialize();
			
			// Set log level after initializing GameAnalytics to make sure log level is not overridden by GameAnalytics
			if (CommandLineArguments.Arguments.Contains("-analytics-log"))
			{
				GA_Setup.SetInfoLog(true);
			}

			SetModData();
		}

		// Subscribed regardless of the option; the handler checks it on each change.
		SettingsBase<GameSettings>.Changed += OnSettingsChanged;
	}

	private void OnDestroy()
	{
		SettingsBase<GameSettings>.Changed -= OnSettingsChanged;
	}

	private void OnSettingsChanged()
	{
		if (Options.Instance.Analytics)
		{
			// A profile not found by asset id is reported as Custom.
			var profile = GlobalConfig<GameProfilesConfig>.Value.Profiles
				.FirstOrDefault(s => s.AssetId == GameSettings.Current.OriginalProfile);
			GameAnalytics.SetCustomDimension01(profile != null ? profile.name : "Custom");
		}
	}

	private void SetModData()
	{
		if (ModManager.ActiveMods.Count > 0)
		{
			if (ModManager.HasMultiplayerMods)
			{
				GameAnalytics.SetCustomDimension02(ModManager.HasCommunityMods ? "CommunityMultiplayerMods" : "OurMultiplayerMods");
			}
			else
			{
				GameAnalytics.SetCustomDimension02(ModManager.HasCommunityMods ? "CommunityLocalMods" : "OurLocalMods");
			}
		}
		else
		{
			GameAnalytics.SetCustomDimension02("NoMods");
		}
	}

	public void SetAccepted()
	{
		PlayerPrefs.SetInt(m_prefsSetting, 1);
		PlayerPrefs.Save();
	}
}
