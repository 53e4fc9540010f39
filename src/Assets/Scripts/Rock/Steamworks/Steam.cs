using System;
using System.Diagnostics;
using Steamworks;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>The game's connection to Steam; without a running Steam, IsInitialized stays false and the Steam features are off.</summary>
public static class Steam
{
	private static bool m_initialized;

	public static bool IsInitialized => m_initialized;

	/// <summary>Signed-in user's Steam id, 0 without Steam</summary>
	public static ulong SteamUserId => m_initialized ? SteamUser.GetSteamID().m_SteamID : 0UL;

	public static int BuildId => m_initialized ? SteamApps.GetAppBuildId() : 0;

	public static string BranchName => m_initialized && SteamApps.GetCurrentBetaName(out string name, 128) ? name : string.Empty;

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
	private static void Init()
	{
		if (StorePlatform.Current == StorePlatform.Kind.Steam)
		{
			m_initialized = SteamAPI.Init();
			if (m_initialized)
			{
				ApplicationCallbacks.Updated += SteamAPI.RunCallbacks;
				ApplicationCallbacks.Destroyed += Shutdown;
			}
		}
	}

	private static void Shutdown()
	{
		ApplicationCallbacks.Updated -= SteamAPI.RunCallbacks;
		ApplicationCallbacks.Destroyed -= Shutdown;
		m_initialized = false;
		SteamAPI.Shutdown();
	}

	/// <summary>
	/// Path of the running Steam client's executable, null without Steam
	/// </summary>
	public static string GetSteamExecutablePath()
	{
		if (!m_initialized)
			return null;

		foreach (var process in Process.GetProcessesByName("steam"))
		{
			try
			{
				return process.MainModule?.FileName;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				process.Dispose();
			}
		}
		return null;
	}
}
