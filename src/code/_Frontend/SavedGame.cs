using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Acts as the main interface for saving and loading the game.
/// All save and load operations should go through this class.
/// </summary>
public class SavedGame
{
	public readonly string Name;
	public readonly string Path;
	public readonly string ScreenshotPath;

	/// <summary>
	/// Called whenever any saved game is about to be loaded.
	/// Passes the saved game and the base data that was read from the disk.
	/// </summary>
	public static event Action<SavedGame, DataSceneBase> Loading;

	/// <summary>
	/// Root directory for saved game files.
	/// </summary>
	public static readonly string Directory = System.IO.Path.Combine(Application.persistentDataPath, "Saves");

	public static readonly string NewGameSave = "NewGame";
	public static readonly Version MinimumSupportedVersion = new Version(1, 19, 0, 0);

	// Properties.

	public bool Exists
	{
		get { return File.Exists(Path); }
	}

	public DateTime LastWrite
	{
		// For a missing file .NET returns a fixed early time instead of throwing, so missing saves
		// sort as oldest.
		get { return File.GetLastWriteTime(Path); }
	}

	public static string[] Saves
	{
		get
		{
			if (!System.IO.Directory.Exists(SavedGame.Directory))
			{
				return EmptyArray<string>.Value;
			}
			else
			{
				// Only the top-level .sav files are listed, returned without extension. The
				// constructor adds ".sav" back.
				return System.IO.Directory.GetFiles(Directory, "*.sav", SearchOption.TopDirectoryOnly).Select(s => System.IO.Path.GetFileNameWithoutExtension(s)).ToArray();
			}
		}
	}


	// Constructors.

	public SavedGame(string saveGameName)
	{
		this.Name = saveGameName;
		this.Path = System.IO.Path.Combine(Directory, saveGameName + ".sav");
		this.ScreenshotPath = System.IO.Path.Combine(Directory, saveGameName + ".png");
	}


	public void Delete()
	{
		// Missing files are not an error for File.Delete, but a missing Saves directory makes it
		// throw.
		File.Delete(Path);
		File.Delete(ScreenshotPath);
	}

	public string GetContents()
	{
		if (!File.Exists(Path))
			return null;

		return File.ReadAllText(Path);
	}

	public byte[] GetBinaryContents()
	{
		if (!File.Exists(Path))
			return null;

		return File.ReadAllBytes(Path);
	}

	public static SavedGame GetLastSave()
	{
		SavedGame lastSave = null;

		foreach (string saveGameFile in SavedGame.Saves)
		{
			SavedGame save = new SavedGame(saveGameFile);
			// Ties keep the save enumerated first. With no saves the result stays null.
			if ((lastSave == null) || (save.LastWrite > lastSave.LastWrite))
				lastSave = save;
		}

		return lastSave;
	}

	public static SavedGame GetAutoSaveSlot()
	{
		var autoSave1 = new SavedGame("Autosave01");
		var autoSave2 = new SavedGame("Autosave02");

		// Returns slot 1 when it is missing, or when both exist and slot 1 is no newer; otherwise
		// slot 2. E.g. slot 1 at 10:00 and slot 2 at 11:00 overwrites slot 1. Equal times also
		// pick slot 1.
		if (!autoSave1.Exists || (autoSave2.Exists && autoSave1.LastWrite <= autoSave2.LastWrite))
			return autoSave1;
		return autoSave2;
	}

	public static SavedGame AutoSave()
	{
		var target = GetAutoSaveSlot();
		target.Save();
		return target;
	}

	public static void SaveNewGame(SavedGame slot, string sceneName, Settings settings, bool saveScreenshot)
	{
		Debug.LogFormat("Saving: {0}", slot.Name);

		var sceneData = new DataSceneBase();
		// A new game stores only base data and startup settings, not a full scene.
		SceneSaver.SaveBase(sceneData, sceneName, settings, saveStartupSettings: true);

		slot.WriteSave(sceneData, saveScreenshot);
	}

	public void Save()
	{
		Debug.LogFormat("Saving: {0}", Name);

		var data = SceneSaver.Save();
		// The background GUID is stored only when the primary drillship's train sits at a location
		// that has a LoadingScreenBackground.
		if (Player.Local.AsCrew().PrimaryDrillship.TryGetComponentSafe<Train>(out var train))
		{
			if (train.Location.TryGetComponentSafe<LoadingScreenBackground>(out var background))
			{
				data.Background = background.StreamingAsset.Guid.ToString();
			}
		}

		WriteSave(data);
	}

	private void WriteSave(DataSceneBase data, bool saveScreenshot = true)
	{
		// The file write below needs the directory to exist.
		if (!System.IO.Directory.Exists(SavedGame.Directory))
			System.IO.Directory.CreateDirectory(SavedGame.Directory);

		Serialize(Path, data);

		if (saveScreenshot)
			SaveScreenshot(ScreenshotPath, 256, 160);
	}

	private void SaveScreenshot(string path, int width, int height)
	{
		var camera = CameraPriority.GetActiveCamera();
		if (camera == null)
			camera = Camera.main;
		// With no camera, any older screenshot is deleted so a stale picture is not shown next to
		// the new save.
		if (camera == null)
		{
			try
			{
				if (File.Exists(path))
					File.Delete(path);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
			return;
		}

		// The camera is rendered into an offscreen texture of the requested size (256 x 160 from
		// WriteSave). ReadPixels reads from RenderTexture.active, so active must be set first.
		RenderTexture rt = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
		camera.targetTexture = rt;
		camera.Render();
		RenderTexture.active = rt;
		Texture2D screenshot = new Texture2D(width, height, TextureFormat.RGB24, false);
		screenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
		var bytes = screenshot.EncodeToJPG(90);
		UnityEngine.Object.DestroyImmediate(screenshot, true);
		// A failed image write is logged rather than thrown, so the cleanup below still runs.
		try
		{
			File.WriteAllBytes(path, bytes);
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}

		// Restore the render target and camera so the camera goes back to drawing to the screen,
		// then free the texture.
		RenderTexture.active = null;
		camera.targetTexture = null;
		UnityEngine.Object.DestroyImmediate(rt, true);
	}

	public bool TryLoad(bool loadIncompatible, bool applyMods)
	{
		// Returns false without reading anything when the file is missing.
		return Exists && Load(loadIncompatible, applyMods);
	}

	public bool Load(bool loadIncompatible, bool applyMods)
	{
		Debug.LogFormat("Loading: {0}", Name);

		var data = PersistenceJsonExtensions.ReadSceneBaseData(Path);
		var saveVersion = Version.Parse(data.Version);
		// The base upgrade runs before the compatibility check, so it is applied even to saves
		// that are then rejected.
		ApplySaveFileCompatibilityBase(data, saveVersion);

		if (!loadIncompatible && !IsCompatible(data.Version))
			return false;

		if (applyMods)
		{
			ApplyModsAndLoad(this, data);
		}
		else
		{
			Load(this, data);
		}
		// True only means the load was started. With mods it may wait on a dialog or a restart,
		// and the scene is not yet loaded.
		return true;
	}

	public void ReplaceSettings(DataGameSettings newSettings)
	{
		// Only the root "Settings" property is replaced. The rest of the file stays as read.
		var root = PersistenceJsonExtensions.ReadFromFileLinq(Path);
		using (var writer = new JTokenWriter())
		{
			JsonSerializer.Create(JsonSettings.Save).Serialize(writer, newSettings, typeof(object));
			root["Settings"] = writer.Token;
		}
		PersistenceJsonExtensions.WriteToFileLinq(root, Path);
	}

	private static void ApplyModsAndLoad(SavedGame game, DataSceneBase data)
	{
		DataGameSettings settings = data.Settings as DataGameSettings;
		ModId[] workshopItems = (settings?.Mods).OrEmpty();
		bool hadNoMods = workshopItems.Length == 0 && ModManager.Configuration.Mods.Count == 0;
		// A MaxPlayers of 0 is treated as single player. Missing game settings also count as
		// single player.
		bool multiplayer = (settings != null && settings.Multiplayer.MaxPlayers != 0);
		bool enabledEquals = ModConfigCompareHelper.IsEquivalent(ModManager.Configuration, workshopItems);
		// No mods in the save and none configured: load directly. Single player with an equivalent
		// mod set: load directly. Multiplayer with an equivalent set: go through the resolver.
		// Different set: let the player choose between loading anyway and resolving.
		if (hadNoMods || (!multiplayer && enabledEquals))
		{
			Load(game, data);
		}
		else if (enabledEquals)
		{
			ResolveMods(game, data, settings);
		}
		else
		{
			var loadUi = MainMenuManager.Instance.Open(GlobalConfig<ModLoadDialogUi>.Value.GetComponent<UiScreen>()).GetComponentInChildren<ModLoadDialogUi>();
			loadUi.Show(workshopItems, () => Load(game, data), () => ResolveMods(game, data, settings));
		}
	}

	private static void ResolveMods(SavedGame game, DataSceneBase data, DataGameSettings settings)
	{
		string onLoad = $"+load {game.Name} -mods_resolved"; // load then and pass -mods_resolved to the new process.
		var resolveUi = MainMenuManager.Instance.Open(GlobalConfig<ModResolverUi>.Value.GetComponent<UiScreen>()).GetComponentInChildren<ModResolverUi>();
		resolveUi.SetSavedGame(new SavedGame(game.Name), settings);
		resolveUi.BeginResolve((settings?.Mods).OrEmpty(), onLoad, () => Load(game, data));
	}

	private static void Load(SavedGame game, DataSceneBase data)
	{
		// Subscribers see the data before its settings are applied and before the scene starts
		// loading.
		Loading?.Invoke(game, data);
		if (data.Settings is DataGameSettings dataGameSettings)
			Settings.Apply(dataGameSettings);

		// After the scene loads, the full save is read again from this path, so the file must
		// still exist then.
		var loadingScreen = LoadingScreen.Show(data.Scene, (x) => OnLoaded(game.Path));
		if (loadingScreen != null)
			loadingScreen.SetBackground(StreamingAssetDatabase.GetPath(GUID.Parse(data.Background)));
	}

	public bool IsCompatible(string saveVersion)
	{
		var parsedSaveVersion = Version.Parse(saveVersion);
		// Versions are compared by Number only.
		return parsedSaveVersion.Number >= MinimumSupportedVersion.Number;
	}

	public DataSceneBase LoadBaseData()
	{
		return PersistenceJsonExtensions.ReadSceneBaseData(Path);
	}

	private static void OnLoaded(string savePath)
	{
		ApplySavedGame(Deserialize(savePath));
	}

	public static void Serialize(string path, DataSceneBase data)
	{
		data.WriteToFile(path);
	}

	public static DataSaveGame Deserialize(string savePath)
	{
		// The as-cast yields null when the file's root is not a DataSaveGame.
		return PersistenceJsonExtensions.ReadFromFile(savePath) as DataSaveGame;
	}

	public static void ApplySavedGame(DataSaveGame data)
	{
		// Settings are dropped before hand-off. A file whose root is not a DataSaveGame arrives
		// here as null and is passed on as null.
		if (data != null)
			data.Settings = null;
		StartMultiplayer.GameToLoad = data;
	}

	/// <summary>
	/// Loads a serialized game state, so that the game instantly changes to this state.
	/// This assumes that the game is already set up for the exact same scene as the game state was originally saved from.
	/// </summary>
	public static void Load(DataSaveGame data)
	{
		var saveVersion = Version.Parse(data.Version);
		// Pre-read upgrades must run before SceneSaver.Load consumes the data. Post upgrades come
		// after it because they act on live objects.
		ApplySaveFileCompatibility(data, saveVersion);
		SceneSaver.Load(data);

		// Make sure the time is restored to normal time scale, in case the save is done while pausing.
		Time.timeScale = 1f;

		ApplyPostLoadCompatibility(saveVersion);
	}

	/// <summary>
	/// Applies a data upgrade on older save data that will be executed exactly once.
	/// This is run before any data is read from disk meaning this can be used to fix read errors for example.
	/// </summary>
	private static void Upgrade<T>(ushort major, ushort minor, ushort build, Version saveVersion, T data, Action<T> upgradeFunc) where T : Data
	{
		var upgradeToVersion = new Version(major, minor, build, 0);
		if (saveVersion >= upgradeToVersion)
			return;
		upgradeFunc(data);
	}

	/// <summary>
	/// Applies a data upgrade on older save data that will be executed exactly once.
	/// This is run after all data has been read from disk meaning this can apply changes using live world data.
	/// </summary>
	private static void UpgradePost(ushort major, ushort minor, ushort build, Version saveVersion, Action upgradeFunc)
	{
		var upgradeToVersion = new Version(major, minor, build, 0);
		if (saveVersion >= upgradeToVersion)
			return;
		upgradeFunc();
	}

	/// <summary>
	/// Applies fix-ups to save files with a lower version number.
	/// Should only be done for a major version change, otherwise new save files won't have the same order.
	/// </summary>
	private static void ApplySaveFileCompatibilityBase(DataSceneBase data, Version saveFileVersion)
	{
		// Runs on base data before the compatibility check. See Load.
		Upgrade(1, 24, 327, saveFileVersion, data, UpgradeGameSettings);
	}

	/// <summary>
	/// Applies fix-ups to save files with a lower version number.
	/// Should only be done for a major version change, otherwise new save files won't have the same order.
	/// </summary>
	private static void ApplySaveFileCompatibility(DataSaveGame data, Version saveFileVersion)
	{
		// Steps run in listed order, and later ones rely on earlier ones. UpgradePlayerId must
		// stay first because UpgradeMapMemory and UpgradeQuests look for the player whose ObjectId
		// is "local".
		Upgrade(1, 23, 0, saveFileVersion, data, UpgradePlayerId);
		Upgrade(1, 23, 0, saveFileVersion, data, UpgradeTrainCrewOwner);
		Upgrade(1, 23, 122, saveFileVersion, data, UpgradeMapMemory);
		Upgrade(1, 23, 145, saveFileVersion, data, UpgradeDrillshipIds);
		Upgrade(1, 23, 204, saveFileVersion, data, UpgradeQuests);
		Upgrade(1, 23, 212, saveFileVersion, data, UpgradePersistentDynamicObjects);
		Upgrade(1, 23, 234, saveFileVersion, data, UpgradeRemoveUndergroundCogs);
		Upgrade(1, 27, 21, saveFileVersion, data, UpgradeGiveWrenchPickaxe);
		// UpgradeTrainCrewRemoveIsland must run before UpgradeTrainCrewSetPlayerTeam. Crews it
		// sets to Cog are no longer TeamId.None, so they are not turned into player teams.
		Upgrade(1, 29, 390, saveFileVersion, data, UpgradeTrainCrewRemoveIsland);
		Upgrade(1, 29, 390, saveFileVersion, data, UpgradeTrainCrewSetPlayerTeam);
		Upgrade(1, 30, 200, saveFileVersion, data, UpgradeCaveDeviceModules);
		Upgrade(1, 31, 0, saveFileVersion, data, CombinePlayerHelpPages);
		Upgrade(1, 32, 0, saveFileVersion, data, UpgradeDrillHealth);
		Upgrade(1, 33, 156, saveFileVersion, data, UpgradeCaveDeviceGrid);
	}

	/// <summary>
	/// Applies fix-ups to save files with a lower version number.
	/// Should only be done for a major version change, otherwise new save files won't have the same order.
	/// </summary>
	private static void ApplyPostLoadCompatibility(Version saveFileVersion)
	{
		UpgradePost(1, 22, 0, saveFileVersion, ApplyMissingDrillUpgrade);
		UpgradePost(1, 24, 494, saveFileVersion, LimitAgentCount);
		UpgradePost(1, 29, 390, saveFileVersion, SetTeamOfCranes);
		UpgradePost(1, 31, 98, saveFileVersion, SetLandingSiteOfDrillshipTrash);
		UpgradePost(1, 31, 554, saveFileVersion, GiveHandComputer);
	}

	private static void UpgradeGameSettings(DataSceneBase obj)
	{
		if (obj.Settings.TryCast(out DataGameSettings dataSettings))
		{
			var originalProfile = dataSettings.Settings.OriginalProfile;
			var normalProfile = GUID.Parse("bb3b74fd2f1f7a7439790500b9744745");
			var profiles = GlobalConfig<GameProfilesConfig>.Value.Profiles;
			// Use normal profile for default values if the original one can't be found.
			var referenceProfile = profiles.FirstOrDefault((s) => s.AssetId == originalProfile) ?? profiles.FirstOrDefault((s) => s.AssetId == normalProfile);
			if (referenceProfile != null)
			{
				dataSettings.Settings.EnemyRespawnRate = referenceProfile.Settings.EnemyRespawnRate;
				dataSettings.Settings.GroupSizePerExtraPlayer = referenceProfile.Settings.GroupSizePerExtraPlayer;
				dataSettings.Settings.RespawnRatePerExtraPlayer = referenceProfile.Settings.RespawnRatePerExtraPlayer;
			}
		}
	}

	private static void LimitAgentCount()
	{
		// A MaxCount of 0 or less means no limit, so nothing is removed.
		if (Agent.MaxCount > 0 && Agent.TotalCount > Agent.MaxCount)
		{
			System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();

			var cogs = new List<Agent>(Agent.TotalCount);
			var enemies = new List<Agent>(Agent.TotalCount);
			foreach (var agent in Agent.Instances)
			{
				if (agent.TryGetComponentSafe<Health>(out var health) && !health.IsDead)
					enemies.Add(agent);
				else
					cogs.Add(agent);
			}

			// Agents without a living Health fill the removal list first. E.g. Total 120, Max 100:
			// remove 20. With 5 such agents, 15 random living ones are added. With 30, the list is
			// trimmed at random down to 20.
			int agentsToRemove = Agent.TotalCount - Agent.MaxCount;

			// Remove enemies before any of our own agents.
			if (agentsToRemove > cogs.Count)
			{
				int removeEnemyAmount = agentsToRemove - cogs.Count;
				foreach (var agent in enemies.Random(removeEnemyAmount))
					cogs.Add(agent);
			}

			// Remove agents until we reach target amount.
			while (cogs.Count > agentsToRemove)
				cogs.RemoveAtFast(UnityEngine.Random.Range(0, cogs.Count));

			// Destroy the remaining agents.
			foreach (var agent in cogs)
				GameObject.Destroy(agent.gameObject);

			Debug.Log(string.Format("Limited agents to {0} in {1:0.0} ms, remove {2} agents", Agent.MaxCount, timer.Elapsed.TotalMilliseconds, cogs.Count));
		}
	}

	private static void SetTeamOfCranes()
	{
		foreach (var drillship in Drillship.Instances)
		{
			var crane = drillship.transform.parent;
			// The drillship's parent counts as a crane only when it carries both CaveDeviceLaser
			// and Team.
			if (crane != null && crane.TryGetComponent<CaveDeviceLaser>(out _) && crane.TryGetComponent<Team>(out var team))
			{
				team.SetTeam(TeamId.Cog, true);
			}
		}
	}

	private static void SetLandingSiteOfDrillshipTrash()
	{
		foreach (var trash in DrillshipTrashPart.Instances)
		{
			// Some drillship trash parts changed actual scene object ID in older versions.
			// These can now be destroyed without removing the cave blocks that were destroyed when they were created.
			if (trash.LandingSite == null)
				trash.AssignClosestLandingSite();
		}
	}

	private static void UpgradeCaveDeviceModules(DataSaveGame data)
	{
		var objectIds = new[] { GUID.Parse("f4baca79b9bb41cea06bfae6b9b3582d"), GUID.Parse("bc94e09499ac45eb894525fb316ae3f0"), GUID.Parse("37cd29ba060147fda80f20e12a426f55"), GUID.Parse("08a2a26068b444a896785dc8d708030f") };
		foreach (var obj in data.SceneObjects)
		{
			// Only the nested DataExplicitGameObjects on modules of these four scene objects are
			// removed. Their other components stay.
			if (GUID.TryParse(obj.ObjectId, out GUID guid) && objectIds.Contains(guid))
			{
				var list = obj.GetComponent<DataExplicitGameObjects>();
				if (list != null)
				{
					foreach (var module in list.Objects)
					{
						var container = module.GetComponent<DataExplicitGameObjects>();
						if (container != null)
						{
							module.Components.Remove(container);
						}
					}
				}
			}
		}
	}

	private static void UpgradeTrainCrewSetPlayerTeam(DataSaveGame data)
	{
		foreach (var obj in data.Objects)
		{
			var comps = obj.Components;
			foreach (var crew in comps.OfType<DataTrainCrew>())
			{
				// Only crews still without a team get Player, and only when one of their members
				// is a saved player.
				if (crew.TeamId == (byte)TeamId.None)
				{
					for (int index = 0; index < crew.Crew.Length; index++)
					{
						foreach (var player in data.Players)
						{
							if (crew.Crew[index].ReferenceId == player.ReferenceId)
							{
								crew.TeamId = (byte)TeamId.Player;
								break;
							}
						}
					}
				}
			}
		}
	}

	private static void UpgradeTrainCrewRemoveIsland(DataSaveGame data)
	{
		// No island reference in the save means there is nothing to remove.
		if (data.Island.ReferenceId == 0)
			return;

		foreach (var obj in data.Objects)
		{
			var comps = obj.Components;
			foreach (var crew in comps.OfType<DataTrainCrew>())
			{
				for (int index = 0; index < crew.Crew.Length; index++)
				{
					if (crew.Crew[index].ReferenceId == data.Island.ReferenceId)
					{
						ArrayHelper.RemoveAt(ref crew.Crew, index);
						// Step back after removing so the element shifted into this index is also
						// checked.
						index--;
						crew.TeamId = (byte)TeamId.Cog;
					}
				}
			}
		}
	}

	private static void UpgradeGiveWrenchPickaxe(DataSaveGame data)
	{
		var wrenchGuid = GUID.Parse("c88c68b3fc481bf44830246bc880d3aa");
		var pickaxeGuid = GUID.Parse("c36fdd64ef80d8648803c6ca6463fd63");

		foreach (var obj in data.Players.OrEmpty())
		{
			var inventory = obj.GetComponent<DataInventory>();
			// Both items are inserted at slot 0, so when both are added the pickaxe ends up before
			// the wrench. An item whose definition cannot be found is skipped.
			if (!inventory.Contains(wrenchGuid))
			{
				if (RuntimeAssetDatabase.TryGetDefinition<ItemDefinition>(wrenchGuid, out var item))
				{
					if (inventory.Slots == null)
						inventory.Slots = EmptyArray<DataInventorySlot>.Value;
					ArrayHelper.Insert(ref inventory.Slots, 0, new DataInventorySlot() { Item = item, Amount = 1, Stats = new PropertySet() });
				}
			}
			if (!inventory.Contains(pickaxeGuid))
			{
				if (RuntimeAssetDatabase.TryGetDefinition<ItemDefinition>(pickaxeGuid, out var item))
				{
					if (inventory.Slots == null)
						inventory.Slots = EmptyArray<DataInventorySlot>.Value;
					ArrayHelper.Insert(ref inventory.Slots, 0, new DataInventorySlot() { Item = item, Amount = 1, Stats = new PropertySet() });
				}
			}
		}
	}

	private static void UpgradeRemoveUndergroundCogs(DataSaveGame data)
	{
		// Walks backwards so RemoveAt does not shift unvisited objects into an index already
		// passed.
		for (int index = data.Objects.Count - 1; index >= 0; index--)
		{
			var obj = data.Objects[index];
			if (obj.ObjectId != null && obj.ObjectId.Contains(", CogCrew"))
			{
				data.Objects.RemoveAt(index);
				continue;
			}

			var crew = obj.GetComponent<DataCrew>();
			if (crew != null)
			{
				crew.Groups = EmptyArray<ObjectReference[]>.Value;
			}

			var trainCrew = obj.GetComponent<DataTrainCrew>();
			if (trainCrew != null && trainCrew.Crew != null)
			{
				// Crew entries with a null IdString are dropped as well.
				trainCrew.Crew = trainCrew.Crew.Where((s) => s.IdString != null && !s.IdString.Contains(", CogCrew")).ToArray();
			}
		}
	}

	private static void UpgradePersistentDynamicObjects(DataSaveGame data)
	{
		foreach (var obj in data.Objects)
		{
			var transform = obj.GetComponent<DataTransform>();
			if (transform != null)
			{
				// Copies the transform onto the object itself. The DataTransform component stays
				// in place.
				obj.Position = transform.Position;
				obj.Rotation = transform.Rotation;
			}
		}
	}

	private static void UpgradeQuests(DataSaveGame data)
	{
		if (data.Players.Count > 0)
		{
			// Relies on UpgradePlayerId having named the first player "local". Otherwise falls
			// back to the first player.
			var player1 = data.Players.FirstOrDefault((s) => s.ObjectId == "local") ?? data.Players[0];
			var dataQuests = player1?.Components.OfType<DataPlayerQuests>().FirstOrDefault();
			if (dataQuests != null)
			{
				player1.Components.Remove(dataQuests);
				data.Island.Components.Add(dataQuests);
			}
		}
	}

	private static void UpgradePlayerId(DataSaveGame data)
	{
		if (data.Players.Count > 0)
		{
			data.Players[0].ObjectId = "local";

			var dataPlayer = data.Players[0].Components.FirstOfType<DataPlayer>();
			if (dataPlayer != null)
				dataPlayer.Id = "local";
		}
	}

	private static void UpgradeTrainCrewOwner(DataSaveGame data)
	{
		var cogIdsWithItems = new[]
		{
			GUID.Parse("6385ab4895c94163a624b2e6b48fd677"), GUID.Parse("61de5f7b279d48a0a35b33b18150b37b"), GUID.Parse("dbdd83bbe0544fb7a3980d5fa8b2da40"), GUID.Parse("a30f2140e41049e982dbbbce85291a45"), GUID.Parse("ba258f85e921497c951f43f0f4ed86a5"), GUID.Parse("c5d35ab060934a52aaa2d737b5462a9d"), GUID.Parse("f100e38e4faa49c0b77debef1e9a7c13"), GUID.Parse("2a19edffe6224c0cad3836a62d68e894"),
			GUID.Parse("be1ab9c8ecb749ebb74b2d5825904dfa"), GUID.Parse("0c2d1ede38ca4d5c9692897a3a006491"), GUID.Parse("4cb84ba4efb24e5d9e014224838fdc91"), GUID.Parse("487937a668d64910a63f366529437fb1"), GUID.Parse("8f6d028cfbbb44079d7fb8081a3253e5"), GUID.Parse("c795a2ed10024d2c81d10a998bf0d97e"), GUID.Parse("748e494ea75c473d8cb364b4b5cbf1cf"), GUID.Parse("5a6df03c610f4775b3e5d8dca99ccf52"),
			GUID.Parse("190727d5422e4618a1f7e3ec3924f037"), GUID.Parse("0a7c290e9b1b473dbfb5e98cd12893c3"), GUID.Parse("119014a1549543178e14c6cf648f6e43"), GUID.Parse("d2ce3321efc6491c93e03b33ee64fdeb"), GUID.Parse("e6fa35c3d71440cc9ce8b2ab849c4357"), GUID.Parse("74ef2c67f0f64b21b9227d745a78fb74"), GUID.Parse("3cf8b1b8861144f1966ecbedd630f87d"),
			GUID.Parse("15a5fba2cec049449aa5de13b56df4b9"), GUID.Parse("747f45534a9942a0bb9d645053235038"), GUID.Parse("c47b20909983439ca2a78a446c35298a"), GUID.Parse("a66eb78ee3ae45e3bf006385c15bc0b3"), GUID.Parse("8512d2a396c9494e8f19958c35e8adea"), GUID.Parse("f368e72d0c3f4d589b8fe451712d095f"), GUID.Parse("f402119f27784e0fa182536be81e07c8"),
			GUID.Parse("f0b5c5dc808e4fa4b878f0806560424a"), GUID.Parse("fd24ced10695429b9ab7bb40d27dd1ab"), GUID.Parse("db4c417e87d74fc896a4153b3e81eb3d"),
		};

		if (data.Island.ReferenceId == 0)
		{
			// Make sure the island has an actual ID.
			data.Island.ReferenceId = -1;
		}
		var islandRef = ObjectReference.Reference(data.Island.ReferenceId, "Island");

		foreach (var obj in data.Objects)
		{
			foreach (var crew in obj.Components.OfType<DataTrainCrew>())
			{
				if (crew.Owner.IsNull)
					continue;

				// The previous system only saved owner for their own crew.
				// The Island owner was only telling us that more crew were added to the crew array.
				if (cogIdsWithItems.Contains(crew.Owner.SceneObjectId))
				{
					crew.Owner = islandRef;
				}

				// The former owner becomes the first crew entry and Owner is cleared. For the
				// listed IDs that entry is the island reference, which
				// UpgradeTrainCrewRemoveIsland later strips out.
				ArrayHelper.Insert(ref crew.Crew, 0, crew.Owner);
				crew.Owner = default;
			}
		}
	}

	private static void UpgradeMapMemory(DataSaveGame data)
	{
		var player1 = data.Players.FirstOrDefault((s) => s.ObjectId == "local") ?? data.Players.FirstOrDefault();
		var mapMemory = player1?.Components.OfType<DataMapMemory>().FirstOrDefault();
		if (mapMemory != null)
		{
			// Each entry is compressed once. The version guard skips this for saves already at
			// 1.23.122 or later, so data is not compressed twice.
			for (int index = 0; index < mapMemory.Data.Length; index++)
			{
				mapMemory.Data[index].Data = Compression.Compress(mapMemory.Data[index].Data);
			}
			// Map memory moves from the first player to the island.
			data.Island.Components.Add(mapMemory);
			player1.Components.Remove(mapMemory);
		}
	}

	private static void UpgradeDrillshipIds(DataSaveGame data)
	{
		var ashfallId = GUID.Parse("b3ed4ed55dd061c47ac4abe9dd60994c");
		var frostshotId = GUID.Parse("9fd951cd2f065b54a88da64dffa8038a");
		var leviathansIds = new[] { GUID.Parse("84875d8aec513204ab51a352da19d43e") };
		var theMazeIds = new[] { GUID.Parse("ed25502ee7ea35b40ad0943827fa2639"), GUID.Parse("a350aab5f3720034f89b54f72b671413"), GUID.Parse("3318a78d23ac9af4a81e103cb9c0f832"), GUID.Parse("b3ce84b23c23d534ea46487288aa386f"), GUID.Parse("9221791fbdf24ef44a25e5c8e5879847"), GUID.Parse("ea17b922f4d5ed34b9bac00fdf7a6d37"), GUID.Parse("e89383570e2a7e243b7e996ff3ce5604"), GUID.Parse("b744e7e63b6d0e345839c214466ce79e"), GUID.Parse("93e0933910f3d114dae83d736c3f513f"), GUID.Parse("7e3c86c66880f4d43b192dd3d5bece39"), GUID.Parse("c6085ce04a169a7488ae5ded6d54fb19"), GUID.Parse("ef53b3d1d24306f4f937e4392f09f04c"), GUID.Parse("888132749d8e6fa4aa9cab92beedebb7"), GUID.Parse("fd4491c28658acd4da909fc3e5593ae3"), GUID.Parse("d3bae5ccb3045d14d82f14c4fc0f81e1"), GUID.Parse("bf083145e07240b4fbcb1fba78a1f410"), GUID.Parse("8d0072783a6635a47a8fccfc5867e37a"), GUID.Parse("b30f203850458694d81354bce8d5598b"), GUID.Parse("62f4188127d84b84bb29ca1443752e90"), GUID.Parse("105a87aef67179c4a86b4cab7bdef751"), GUID.Parse("5c3096aead73d724fbb355b342f1d1ef"), GUID.Parse("208a894c26949d24a987a49bc5fc49f9"), GUID.Parse("035643acff659eb4bb33aa146ff5ab07"), GUID.Parse("c4f9463f477a4cb43896c7eda0ea3172") };

		foreach (var obj in data.Objects)
		{
			// Objects whose ID is not a GUID are left unchanged.
			if (!GUID.TryParse(obj.ObjectId, out GUID guid))
				continue;
			if (leviathansIds.Contains(guid))
			{
				obj.ObjectId = ashfallId.ToString();
			}
			else if (theMazeIds.Contains(guid))
			{
				obj.ObjectId = frostshotId.ToString();
			}
		}
	}

	private static void MoveDrillshipInventoryToSegment(DataSaveGame data)
	{
		foreach (var obj in data.Objects)
		{
			DataTrainWagons wagons = obj.Components.OfType<DataTrainWagons>().FirstOrDefault();
			DataGameObject driveSegment = wagons?.Wagons?.ElementAtOrDefault(0);
			if (driveSegment != null)
			{
				var modules = driveSegment.Components.OfType<DataExplicitGameObjects>().FirstOrDefault()?.Objects;
				if (modules != null)
				{
					// Move the inventory child's components onto the drive segment.
					const string driveInventoryChildName = "DrillInventory";
					int invIndex = modules.FindIndex((s) => s.ObjectId == driveInventoryChildName);
					if (invIndex >= 0)
					{
						// Add each component of the inventory child onto the drive segment.
						foreach (var mod in modules[invIndex].Components)
						{
							driveSegment.Components.Add(mod);
						}

						modules.RemoveAt(invIndex);
					}
				}
			}
		}
	}
	
	private static void ApplyMissingDrillUpgrade()
	{
		foreach (var drill in Drillship.Instances)
		{
			// Give player drillships the drill upgrade that matches their progress.
			if (drill.TryGetComponent<Train>(out var train) && drill.TryGetComponent<TrainCrew>(out var crew) && crew.IsPlayerOwned)
			{
				var isLocatedInBroadEnd = train.Location ?? train.Target;
				var currentDrillship = isLocatedInBroadEnd != null && isLocatedInBroadEnd.Owner.TryGetComponent<SceneObjectIdentifier>(out var targetSceneId) ? targetSceneId.Id : default;
				var currentState = LavaSourceActivation.GetCurrentState(UnityObjectExtensions.Find<Island>(true).LavaSources);

				string moduleNeeded = null;
				var noUpgradeFrostshot = new[] { GUID.Parse("58fc24dc920d4cb683e755befdf48dc5"), GUID.Parse("122f209b31974e4b9bd05bdac17dffa5"), GUID.Parse("6d9589fb0fd14f4dbf67721b75f82c8d") };
				var noUpgradeAshfall = new[] { GUID.Parse("4801dd9ab34746f2b57597fe07917d0e"), GUID.Parse("148a532016ce43698092a7f94d124a75"), GUID.Parse("499532a4cfd14c86a6cc7c864e8a2ca6") };
				var noUpgradeFissure = new[] { GUID.Parse("08b815830cb947d9a247fe6f958ccd33"), GUID.Parse("ff0d9d003f904d79b3dd601abc8b93da"), GUID.Parse("6d118b4e719142cda32f3f1b6a7f3baf") };
				// The first matching branch wins. A state or drillship matching none of them gets
				// no module.
				if (currentState == LavaSourceActivation.States.DestroyedA || noUpgradeFrostshot.Contains(currentDrillship))
				{
					moduleNeeded = "a11806d071ae24c40b3de46aa4ed3bc3";
				}
				else if (currentState == LavaSourceActivation.States.DestroyedAB || noUpgradeAshfall.Contains(currentDrillship))
				{
					moduleNeeded = "a41d6125f2945fd4cbadafa46df09bf0";
				}
				else if (currentState == LavaSourceActivation.States.DestroyedABC || noUpgradeFissure.Contains(currentDrillship))
				{
					moduleNeeded = "904434a1cb2d03846a9c26d568a54920";
				}

				if (moduleNeeded != null && RuntimeAssetDatabase.TryGetDefinition<ItemDefinition>(GUID.Parse(moduleNeeded), out var moduleItemDef))
				{
					Debug.Log("Giving upgrade to player drillship: " + moduleNeeded);
					drill.GetComponent<TrainUpgrades>().Add(null, moduleItemDef, PropertySetReader.EmptySet, 1, 0);
				}
			}
		}
	}

	private static void CombinePlayerHelpPages(DataSaveGame data)
	{
		// Grab all the pages that are active for all players.
		// This combined with the player crew list being fixed will make help pages readable for all.
		var helpPagesSet = new System.Collections.Generic.HashSet<string>();
		foreach (var player in data.Players)
		{
			// I am referencing the type directly here since this is the type name that was used in the save file when it was made.
			if (player.GetComponent<PlayerHelp.DataPlayerHelp>() is PlayerHelp.DataPlayerHelp helpComp)
			{
				foreach (var page in helpComp.Pages)
				{
					helpPagesSet.Add(page.Name);
				}
			}
		}

		// Save the active pages list on the island object instead.
		// This works as exactly the help pages we had before, this is just for fixing backwards compatibility for all the players to read all the help pages.
		data.Island.GetOrAddComponent<DataEnabledHelpPages>().EnabledPages = helpPagesSet.ToArray();
	}
	
	private static void UpgradeDrillHealth(DataSaveGame data)
	{
		foreach (var object1 in data.Objects)
		{
			// Find the train wagon which is the ash drill.
			if (object1.TryGetComponent<DataTrainWagons>(out var wagons) && wagons.WagonCount > 0 && wagons.Wagons[0].TryGetComponent<DataExplicitGameObjects>(out var children) && children.TryGet("Drill", out var drill) && drill.TryGetComponentIndex<DataHealth>(out var health, out int index))
			{
				// Replace the health component with the new one that contains more information.
				drill.Components[index] = new DataDrillHealth() { HealthLevel = health.HealthLevel, IsFunctional = (health.HealthLevel > 0f) };
			}
		}
	}

	private static void UpgradeCaveDeviceGrid(DataSaveGame data)
	{
		foreach (var scene in data.SceneObjects)
		{
			// Find all game objects with an ash cone, module or frost cone caveBase.
			if (scene.TryGetComponent<DataExplicitGameObjects>(out var children))
			{
				foreach (var child in children.Objects)
				{
					// Only cranes whose device still holds a "Grid" child with a DataGridContainer
					// are changed. The grid's modules move onto the crane.
					if (child.TryGetComponent<DataCaveCrane>(out var crane) && child.TryGetComponent<DataExplicitGameObjects>(out var device) && device.Remove("Grid", out var gridObj) && gridObj.TryGetComponent<DataGridContainer>(out var grid))
					{
						crane.Modules = grid.Modules;
						device.Objects.Remove(gridObj);
					}
				}
			}
		}
	}

	private static void GiveHandComputer()
	{
		// Give older save files the hand computer.
		// If the save file was made in the later update it is intended to not have the module so don't apply it.
		if (!GameSettings.Current.OriginalVersion.StartsWith("1.31"))
		{
			foreach (var drill in Drillship.Instances)
			{
				if (drill.TryGetComponent<Train>(out var train) && drill.TryGetComponent<TrainCrew>(out var crew) && crew.IsPlayerOwned && RuntimeAssetDatabase.TryGetDefinition<ItemDefinition>(GUID.Parse("1be57cc701f99b042af856a7a5b8609b"), out var moduleItemDef))
				{
					train.Upgrades.Add(null, moduleItemDef, PropertySetReader.EmptySet, 1, 0);
				}
			}
		}
	}
}
