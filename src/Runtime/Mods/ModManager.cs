using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

/// <summary>
/// Main game mod handling interface
/// </summary>
public static class ModManager
{
	public static readonly string ModConfigPath = Path.Combine(Application.persistentDataPath, "mods.json");
	public delegate Mod EditorModLoaderDelegate(ModId id, GUID guid, out ModLoadError error);
	public static EditorModLoaderDelegate EditorModLoader;

	/// <summary>True once mod system has been initialized, false if we're still waiting for steam</summary>
	private static bool m_initialized = false;

	/// <summary>True when one or more mods that were loaded are from the local file system</summary>
	private static bool m_usesLocalMods = false;
	/// <summary>Mods can optionally provide a flag of whether this mod is supported on multiplayer, default value when not provided is false</summary>
	private static bool m_supportsMultiplayer = true;
	/// <summary>True when at least one community mod was loaded</summary>
	private static bool m_hasCommunityMods = false;
	/// <summary>True when at least one multiplayer-mode mod was loaded</summary>
	private static bool m_hasMultiplayerMods = false;
	/// <summary>List of loaded mods IDs (even ones that are not activate)</summary>
	private static ModConfig m_requestedConfiguration = ModConfig.Empty;
	/// <summary>List of active/loaded active mods</summary>
	private static ModConfig m_configuration = ModConfig.Empty;
	private static List<Mod> m_activeMods = new List<Mod>();
	private static List<AssetBundleInfo> m_activeModBundles = new List<AssetBundleInfo>();
	private static List<Pair<ModId, ModLoadError>> m_failedLoad = new List<Pair<ModId, ModLoadError>>();

	/// <summary>True once mod system has been initialized, false if we're still waiting for steam</summary>
	public static bool IsInitialized => m_initialized;
	/// <summary>True when one or more mods that were loaded are from the local file system</summary>
	public static bool UsesLocalMods => m_usesLocalMods;
	/// <summary>Mods can optionally provide a flag of whether this mod is supported on multiplayer, default value when not provided is false</summary>
	public static bool SupportsMultiplayer => m_supportsMultiplayer;
	/// <summary>True when at least one community mod was loaded</summary>
	public static bool HasCommunityMods => m_hasCommunityMods;
	/// <summary>True when at least one multiplayer-mode mod was loaded</summary>
	public static bool HasMultiplayerMods => m_hasMultiplayerMods;
	/// <summary>List of mods that were requested to be loaded (even those that failed to be loaded)</summary>
	public static ModConfig RequestedConfiguration => m_requestedConfiguration;
	/// <summary>List of active/loaded mods</summary>
	public static ModConfig Configuration => m_configuration;
	/// <summary>List of successfully loaded mods</summary>
	public static ListReader<Mod> ActiveMods => m_activeMods;
	/// <summary>List of all loaded asset bundles by mods that are currently active</summary>
	public static ListReader<AssetBundleInfo> ActiveModBundles => m_activeModBundles;
	/// <summary>List active mods that have a runtime part.
	/// Enumerator allocates when it is first enumerated, otherwise no allocation, do not store.</summary>
	public static ModRuntimeEnumerator ActiveModRuntimes => new ModRuntimeEnumerator(m_activeMods.GetEnumerator());

	/// <summary>List of mods that failed to be loaded</summary>
	public static ListReader<Pair<ModId, ModLoadError>> FailedLoadMods => m_failedLoad;

	// Initialization code called via implicit initializer in GameClock
	static ModManager()
	{
		// The static constructor runs once, so each handler is subscribed only once.
		GameSceneHelper.OnMainMenuLoaded += OnMainMenuLoaded;
		LoadingScreen.SceneLoadingStarted += OnGameLoading;
		GameSceneHelper.OnGameLoaded += OnGameLoaded;
		GameDataLoader.DataLoadingFinished += OnDataLoadingFinished;
	}

	/// <summary>
	/// Entry point for mod loading, called during steam initialization
	/// </summary>
	internal static void Init()
	{
		// The flag is set before the config is read, so later calls return at once and mods are
		// never loaded twice, even if loading throws.
		if (!m_initialized)
		{
			m_initialized = true;
			m_requestedConfiguration = LoadConfig();
			LoadMods(m_requestedConfiguration);
		}
	}

	/// <summary>
	/// Saves mod configuration and cleanly restarts the game in applauch mode
	/// </summary>
	public static void RestartWithConfiguration(ModConfig mods, string commandLineArguments)
	{
		SaveConfig(mods);
		if (!Application.isEditor)
		{
			string path = GetLaunchPath(ref commandLineArguments);
			Debug.Log("Restarting game: " + path + " " + commandLineArguments);
			// With UseShellExecute off, the path is started directly as an executable.
			var process = new Process { StartInfo = { FileName = path, Arguments = commandLineArguments, UseShellExecute = false } };
			process.Start();
			// On Windows the process exits through Environment.Exit; on other platforms it is
			// killed outright. In the editor the config is saved but nothing restarts.
			if (Application.platform == RuntimePlatform.WindowsPlayer)
			{
				Environment.Exit(0);
			}
			else
			{
				Process.GetCurrentProcess().Kill();
			}
		}
	}

	/// <summary>
	/// Loads mod configuration
	/// </summary>
	public static ModConfig LoadConfig()
	{
		try
		{
			return ModConfig.Load(ModConfigPath);
		}
		catch (Exception e)
		{
			Debug.LogException(new InvalidOperationException("Error loading mod config, using empty config", e));
			return ModConfig.Empty;
		}
	}

	/// <summary>
	/// Saves mod configuration
	/// </summary>
	private static void SaveConfig(ModConfig config)
	{
		ModConfig.Save(config, ModConfigPath);
	}

	/// <summary>
	/// Gets steam executable path if the game is started from steam, otherwise gets the path of the current executable
	/// </summary>
	private static string GetLaunchPath(ref string commandLineArguments)
	{
		if (Steam.IsInitialized)
		{
			string steamPath = Steam.GetSteamExecutablePath();
			if (!string.IsNullOrEmpty(steamPath))
			{
				// If launching from steam, we need to provide steam info and close the currently running game instance
				commandLineArguments = $"+app_stop {951440u} {1} -applaunch {951440u} {commandLineArguments}";
				return steamPath;
			}
		}
		// Unity editor in batch mode is an executable

		return Process.GetCurrentProcess().MainModule.FileName;
	}

	/// <summary>
	/// Loads mods with the given configuration
	/// </summary>
	private static void LoadMods(ModConfig config)
	{
		bool hasLocalMods = false;
		bool supportsMultiplayer = true;
		bool hasCommunityMods = false;
		bool hasMultiplayerMods = false;
		var configList = new List<ModConfig.Element>();

		for (int i = 0; i < config.Mods.Count; i++)
		{
			ModConfig.Element element = config.Mods[i];
			if (TryLoadMod(element.ModId, element.RequiredOnClients, out Mod mod, out ModLoadError error))
			{
				m_activeMods.Add(mod);
				// The configuration keeps the version reported by the loaded mod, not the
				// requested one. Failed mods are left out here but stay in the requested
				// configuration.
				configList.Add(new ModConfig.Element(element.ModId, mod.Version, element.Title, element.RequiredOnClients));
				hasLocalMods |= element.ModId.IsLocal;
				// Multiplayer is off if any mod is single-player only, or if it is a local mod
				// that clients would be required to have.
				if (mod.Manifest.MultiplayerMode == ModMultiplayerMode.SinglePlayer || (element.ModId.IsLocal && element.RequiredOnClients))
				{
					supportsMultiplayer = false;
				}
				if (mod.RequiredOnClients)
				{
					hasMultiplayerMods = true;
				}
				// A mod counts as community unless its UniqueModId starts with "Samples." (any
				// case). A missing id also counts. Once one is found, the check is skipped.
				if (!hasCommunityMods)
				{
					if (mod.Manifest.UniqueModId == null || !mod.Manifest.UniqueModId.StartsWith("Samples.", StringComparison.OrdinalIgnoreCase))
					{
						hasCommunityMods = true;
					}
				}
				Debug.Log($"Mod loaded: {element.ModId}, {element.Title}");
			}
			else
			{
				m_failedLoad.Add(new Pair<ModId, ModLoadError>(element.ModId, error));
				Debug.LogError($"Mod loading failed: {error}, {element.ModId}, {element.Title}");
			}
		}

		// The flags are published only after the loop, so the public properties never show a
		// partial result.
		m_configuration = ModConfig.Create(configList);
		m_usesLocalMods = hasLocalMods;
		m_supportsMultiplayer = supportsMultiplayer;
		m_hasCommunityMods = hasCommunityMods;
		m_hasMultiplayerMods = hasMultiplayerMods;
		Debug.Log($"ModManager.ConfigurationCreated, LocalMods: {m_usesLocalMods}, SupportsMultiplayer: {m_supportsMultiplayer}\r\n" + m_configuration.Mods.Select(s => " - " + s.ToString()).JoinStringOrDefault("\r\n"));

		// Add active steam mods to a query to start playtime tracking
		int startCount = SubscribedItems.ExtraQuery.Count;
		foreach (var mod in configList)
		{
			// Entries whose Id is 0 are not added to the query.
			if (mod.Id != 0)
			{
				SubscribedItems.ExtraQuery.Add(new PublishedFileId_t(mod.Id));
			}
		}
		// Without Steam the entries stay in the query, but tracking is not started.
		if (Steam.IsInitialized && SubscribedItems.ExtraQuery.Count > startCount)
		{
			SteamUtility.StartPlaytimeTracking(SubscribedItems.ExtraQuery, startCount, SubscribedItems.ExtraQuery.Count - startCount);
		}

		// Every mod's assemblies load before any init method runs. Each stage then finishes for
		// all mods before the next begins: SubsystemRegistration, create runtimes,
		// AfterAssembliesLoaded, then LoadRuntime.
		foreach (var mod in m_activeMods)
		{
			mod.LoadAssemblies();
		}
		CallRuntimeInitMethods(RuntimeInitializeLoadType.SubsystemRegistration);

		foreach (var mod in m_activeMods)
		{
			mod.CreateRuntime();
		}
		CallRuntimeInitMethods(RuntimeInitializeLoadType.AfterAssembliesLoaded);

		foreach (var mod in m_activeMods)
		{
			mod.LoadRuntime();
		}

		// All menu bundles are listed before any data bundle, in mod order within each group.
		foreach (var mod in m_activeMods)
		{
			m_activeModBundles.AddRange(mod.MenuBundles);
		}
		foreach (var mod in m_activeMods)
		{
			m_activeModBundles.AddRange(mod.DataBundles);
		}
	}

	/// <summary>
	/// <see cref="RuntimeInitializeOnLoadMethodAttribute"/>
	/// </summary>
	public static void CallRuntimeInitMethods(RuntimeInitializeLoadType loadType)
	{
		// Init methods run only in player builds; in the editor this does nothing.
		if (!Application.isEditor)
		{
			foreach (var mod in m_activeMods)
			{
				mod.CallRuntimeInit(loadType);
			}
		}
	}

	private static void OnMainMenuLoaded(Scene scene)
	{
		// AfterSceneLoad is raised on every main menu load, not just the first one.
		CallRuntimeInitMethods(RuntimeInitializeLoadType.AfterSceneLoad);

		foreach (var mod in ActiveModRuntimes)
		{
			mod.OnMainMenuLoaded(scene);
		}
		foreach (var bundle in m_activeModBundles)
		{
			foreach (var asset in bundle.InitAssets)
			{
				if (asset is ModCallbackAsset item)
					item.OnMenuLoaded(scene);
			}
		}
	}

	/// <summary>
	/// Called whenever a scene is being loaded, either as a menu or a game
	/// </summary>
	private static void OnGameLoading(Scene scene, AsyncOperation loadOperation)
	{
		foreach (var mod in ActiveModRuntimes)
		{
			mod.OnGameLoading(scene, loadOperation);
		}

		if (GameDataLoader.IsCompleted)
		{
			OnGameLoadingDataAssets(scene, loadOperation);
		}
		else
		{
			// Delay until data assets are loaded
			GameDataLoader.DataLoadingFinished += () => OnGameLoadingDataAssets(scene, loadOperation);
		}
	}

	private static void OnGameLoadingDataAssets(Scene scene, AsyncOperation loadOperation)
	{
		foreach (var bundle in m_activeModBundles)
		{
			foreach (var asset in bundle.InitAssets)
			{
				if (asset is ModCallbackAsset item)
					item.OnGameLoading(scene, loadOperation);
			}
		}
	}

	/// <summary>
	/// Called whenever a game scene has been loaded (not menu)
	/// </summary>
	private static void OnGameLoaded(Scene scene)
	{
		foreach (var mod in ActiveModRuntimes)
		{
			mod.OnGameLoaded(scene);
		}
		foreach (var bundle in m_activeModBundles)
		{
			foreach (var asset in bundle.InitAssets)
			{
				if (asset is ModCallbackAsset item)
					item.OnGameLoaded(scene);
			}
		}
	}

	/// <summary>
	/// Called when ScriptableObject assets have been loaded, but before any map is loaded
	/// </summary>
	private static void OnDataLoadingFinished()
	{
		foreach (var mod in ActiveModRuntimes)
		{
			mod.OnInitData();
		}
		// Mods whose manifest sets SkipContentPatches get OnInitData but no data patches.
		foreach (Mod mod in m_activeMods)
		{
			if (mod.Manifest.SkipContentPatches)
				continue;
			mod.LoadDataPatches();
		}
	}

	/// <summary>
	/// Loads the mod from editor or from file system cache
	/// </summary>
	private static bool TryLoadMod(ModId id, bool requiredOnClients, out Mod mod, out ModLoadError error)
	{
		if (id.TryGetEditorAsset(out GUID guid))
		{
			error = ModLoadError.EditorNotAvailable;
			// The error is preset above because the null-conditional call leaves it untouched when
			// no EditorModLoader is registered; that case then fails with EditorNotAvailable.
			mod = EditorModLoader?.Invoke(id, guid, out error);
			return mod != null;
		}
		else if (TryGetModPath(id, out string path, out uint version, out error))
		{
			mod = new Mod(id, version, requiredOnClients, path);
			return true;
		}
		mod = null;
		return false;
	}

	/// <summary>
	/// Attempts to get the path to the mod files, on success error is <see cref="ModLoadError.None"/>
	/// </summary>
	private static bool TryGetModPath(ModId id, out string path, out uint version, out ModLoadError error)
	{
		// Both outputs are defaulted so every branch leaves them assigned. A local mod whose
		// directory is missing still returns its path, with FileNotFound.
		version = 0;
		path = null;
		if (!id.IsValid)
		{
			error = ModLoadError.InvalidId;
		}

		else if (id.IsLocal)
		{
			path = LocalMods.RootDir + id.LocalDir;
			error = Directory.Exists(path) ? ModLoadError.None : ModLoadError.FileNotFound;
		}

		else if (!Steam.IsInitialized)
		{
			// We are in early initialization, we can't load steam mods yet.
			error = ModLoadError.SteamNotAvailable;
		}

		else if (SteamUGC.GetItemInstallInfo(new PublishedFileId_t(id.Id), out ulong size, out string stringPath, 512, out uint installedVersion))
		{
			// Mod is installed on steam
			path = stringPath;
			version = installedVersion;
			error = Directory.Exists(path) ? ModLoadError.None : ModLoadError.FileNotFound;
		}
		else
		{
			error = ModLoadError.NotInstalled;
		}

		return error == ModLoadError.None;
	}
}
