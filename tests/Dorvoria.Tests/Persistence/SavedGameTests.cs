/*
 * Runs saved games end to end through SavedGame and SceneSaver. The constructor builds prefabs
 * that survive scene loads: a player, a DorvoriaNetworkManager that spawns that player, and a
 * crate registered in RuntimeAssetDatabase. OpenIsland starts a host from those prefabs, with or
 * without an Island. Each test saves, changes the live state, loads, and checks that crate decay,
 * position and the player's health and inventory come back. Other tests cover a modded new game,
 * refused saves and version upgrades. Dispose deletes the slot file, clears
 * StartMultiplayer.GameToLoad and destroys any leftover crates, manager and players.
 */
using System.IO;
using System.Reflection;
using Rock.InventorySystem;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Dorvoria.Tests.Persistence
{
    // Saved games through SavedGame. The island scene holds the island and the start of the host; a crate made from an exposed
    // prefab is saved with the game and made again on load. The prefabs stand apart from the scene, as assets do.
    [Collection("Engine")]
    public class SavedGameTests : SceneTest
    {
        /// <summary>
        /// The crate prefab's asset id. AnOldSaveIsUpgradedOnLoad uses its string form as a saved
        /// object's ObjectId, so the load makes that object from this prefab.
        /// </summary>
        private static readonly GUID CrateId = GUID.Parse("5a1e0c7e5a1e0c7e5a1e0c7e5a1e0c7e");
        /// <summary>
        /// One slot named tests-saved-game per test instance. Dispose deletes its file if it
        /// exists.
        /// </summary>
        private readonly SavedGame m_slot = new SavedGame("tests-saved-game");
        private readonly NetworkManager m_manager;
        private readonly GameObject m_crate;

        public SavedGameTests()
        {
            var prefabs = New("Prefabs");
            // Keeps the prefabs alive through the scene reload that TryLoad starts.
            Object.DontDestroyOnLoad(prefabs);
            var player = New("Player", prefabs);
            player.AddComponent<NetworkIdentity>(); player.AddComponent<Player>(); player.AddComponent<TrainCrewMember>();
            // The player prefab is assigned through the field m_PlayerPrefab.
            m_manager = Add<DorvoriaNetworkManager>(New("NetworkManager", prefabs), "m_PlayerPrefab", player);
            m_crate = New("Crate", prefabs);
            Add<ExposedPrefab>(m_crate, "m_assetId", CrateId);
            m_crate.AddComponent<PersistentDynamicObject>(); m_crate.AddComponent<DecayBehaviour>();
            // Registration lets a load find the crate prefab by CrateId.
            RuntimeAssetDatabase.Add(m_crate);
        }

        /// <summary>
        /// StartMultiplayer makes the manager from m_manager during one frame. With island false
        /// the scene has no Island, and a save then records Island as null.
        /// </summary>
        private void OpenIsland(bool island = true)
        {
            var start = New("Start");
            Add<StartMultiplayer>(start, "m_managerPrefab", m_manager);
            if (island) Add<Island>(New("Island"));
            start.SetActive(true);
            RunFrames(1);
        }

        /// <summary>
        /// Assert.Single also fails when a load leaves two crates instead of replacing the first.
        /// </summary>
        private DecayBehaviour FindCrate() => Assert.Single(Object.FindObjectsByType<DecayBehaviour>(FindObjectsSortMode.None));

        // Loading reloads the scene and reads the save as the game to load, which the server loads when it starts.
        [Fact]
        public void AGameSavedInItsSlotIsLoadedBackIntoTheReloadedScene()
        {
            OpenIsland();
            var crate = Object.Instantiate(m_crate, new Vector3(1, 2, 3), Quaternion.identity);
            crate.GetComponent<DecayBehaviour>().DecayProgress = 0.25f;
            m_slot.Save();
            // Changing the decay after saving shows whether the load really replaced the live
            // crate.
            crate.GetComponent<DecayBehaviour>().DecayProgress = 0.75f;

            Assert.True(m_slot.TryLoad(loadIncompatible: false, applyMods: false));
            RunFrames(2);
            // Two frames after TryLoad the scene has reloaded and the old crate is destroyed.
            // Unity's == then compares the destroyed object equal to null.
            Assert.True(crate == null);
            // Starting the host again is what loads the save into the fresh scene.
            OpenIsland();
            Assert.Equal(0.25f, FindCrate().DecayProgress, 3); // the crate has decayed on for a frame since it was loaded
            Assert.Equal(new Vector3(1, 2, 3), FindCrate().transform.position);
        }

        // Saving keeps no island when there is none; loading that save restores the players and objects and finishes.
        [Fact]
        public void AGameWithoutAnIslandIsSavedAndLoadedBack()
        {
            OpenIsland(island: false);
            Object.Instantiate(m_crate).GetComponent<DecayBehaviour>().DecayProgress = 0.25f;
            // SceneSaver returns the save data without writing a file.
            var save = SceneSaver.Save();
            Assert.Null(save.Island);
            FindCrate().DecayProgress = 0.75f;
            // Loads in place, without reloading the scene, so the comparison below can be exact.
            SceneSaver.Load(save);
            Assert.Equal(0.25f, FindCrate().DecayProgress);
            // The host's player is kept in Player.AllPlayers under "local" and must be active
            // after the load.
            Assert.True(Player.AllPlayers["local"].gameObject.activeSelf);
        }

        // The saved player is the host's player again: its connection gets the player loaded under "local", not a new one.
        [Fact]
        public void TheLocalPlayerIsLoadedBackWithItsHealthAndInventory()
        {
            // These components go on the shared player prefab, so the host's player carries Health
            // and a 4-slot Inventory.
            var events = m_manager.playerPrefab.AddComponent<GameObjectEvents>();
            Add<Health>(m_manager.playerPrefab, "m_events", events);
            Add<Inventory>(m_manager.playerPrefab, "m_capacity", 4);
            // With a stack of 10, the 5 ore fit in one slot.
            var ore = Set(Definition.Create<ItemDefinition>(new GUID(9, 9, 9, 9)), "m_maxStack", 10);
            RuntimeAssetDatabase.Add(ore);
            try
            {
                OpenIsland();
                Player.Local.GetComponent<Health>().WriteHealthLevel(0.3f);
                Player.Local.GetComponent<Inventory>().Add(ore, PropertySetReader.EmptySet, 5);
                m_slot.Save();
                Assert.True(m_slot.TryLoad(loadIncompatible: false, applyMods: false));
                RunFrames(2);
                OpenIsland();
                var player = Assert.Single(Player.Players);
                // One player, with id "local", who is also Player.Local: the load reused the
                // host's player instead of adding another.
                Assert.Equal(("local", player.gameObject), (player.Id, Player.Local));
                Assert.Equal(0.3f, player.GetComponent<Health>().Level);
                Assert.Equal(5, player.GetComponent<Inventory>().GetAmount(ore));
            }
            finally
            {
                RuntimeAssetDatabase.EnableInBuild(ore.AssetId, false);
                Object.DestroyImmediate(ore);
            }
        }

        // A new game with mods in multiplayer is saved and loaded as a saved game (MenuUtils.StartNewGame): the mod
        // resolver's Continue loads it with the loading screen; a new game saves no background for it.
        [Fact]
        public void ANewGameWithModsGoesThroughTheModResolversContinueToTheIsland()
        {
            // ModManager's private static m_configuration is set to a single mod, so the new game
            // counts as modded. Finally restores ModConfig.Empty.
            var configuration = typeof(ModManager).GetField("m_configuration", BindingFlags.Static | BindingFlags.NonPublic);
            configuration.SetValue(null, ModConfig.Create(new[] { new ModConfig.Element(new ModId("/tests-mod", "Mod"), 0, "Mod", false) }));
            // MaxPlayers 4 makes the new game multiplayer. Finally sets it back to 0.
            MultiplayerSettings.Current.MaxPlayers = 4;
            // The autosave slot that StartNewGame saves to. Finally deletes it.
            var slot = SavedGame.GetAutoSaveSlot();
            var menu = New("MainMenu");
            Add<MainMenuManager>(menu);
            var start = Add<MenuUtils>(menu);
            var loading = New("LoadingScreen", New("Prefabs"));
            // Both screens are built under separate Prefabs objects and published through
            // GlobalConfig, which finally resets to null.
            GlobalConfig<LoadingScreen>.Value = Add<LoadingScreen>(loading, "m_progressBar", Add<Slider>(loading), "m_progressText", Add<TextMeshProUGUI>(loading), "m_textFormat", new LocalizedString("{0}"));
            var resolver = New("ModResolver", New("Prefabs"));
            resolver.AddComponent<UiScreen>();
            GlobalConfig<ModResolverUi>.Value = Add<ModResolverUi>(resolver, "m_resolveText", Add<TextMeshProUGUI>(resolver),
                "m_resolveRestart", Add<Button>(New("Restart", resolver)), "m_continue", Add<Button>(New("Continue", resolver)));
            try
            {
                menu.SetActive(true);
                start.StartNewGame();
                // After StartNewGame, the resolver is the menu's top screen, and Continue moves
                // past it.
                MainMenuManager.Instance.TopScreen.GetComponent<ModResolverUi>().Continue();
                RunFrames(2);
                // The active scene is named after the island scene file, without its extension.
                Assert.Equal(Path.GetFileNameWithoutExtension(GameConstants.IslandScenePath), SceneManager.GetActiveScene().name);
            }
            finally
            {
                configuration.SetValue(null, ModConfig.Empty);
                MultiplayerSettings.Current.MaxPlayers = 0;
                GlobalConfig<LoadingScreen>.Value = null;
                GlobalConfig<ModResolverUi>.Value = null;
                slot.Delete();
                foreach (var screen in Object.FindObjectsByType<LoadingScreen>(FindObjectsSortMode.None)) Object.DestroyImmediate(screen.gameObject);
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("{ not a saved game")]
        public void AMissingOrUnreadableSaveIsRefused(string contents)
        {
            // With null no file is written, so the slot is missing. Otherwise the slot holds the
            // given text.
            if (contents != null)
            {
                Directory.CreateDirectory(SavedGame.Directory);
                File.WriteAllText(m_slot.Path, contents);
            }
            // Counts Loading events. A refused save must return false and raise none.
            int loading = 0;
            System.Action<SavedGame, DataSceneBase> onLoading = (game, data) => loading++;
            SavedGame.Loading += onLoading;
            try
            {
                Assert.False(m_slot.TryLoad(loadIncompatible: false, applyMods: false));
                Assert.Equal(0, loading);
            }
            finally
            {
                SavedGame.Loading -= onLoading;
            }
        }

        // Saves before 1.23.212 held a dynamic object's place in a transform component.
        [Theory]
        [InlineData("1.23.0", 5f)]
        [InlineData("1.23.212", 0f)]
        public void AnOldSaveIsUpgradedOnLoad(string version, float x)
        {
            // For 1.23.0, the DataTransform's x of 5 is applied to the crate. For 1.23.212 it is
            // ignored and the crate stays at x 0. The decay of 0.5 is restored in both cases.
            OpenIsland();
            var crate = new DataDynamicGameObject { ObjectId = CrateId.ToString(), IsEnabled = true, Components = { new DataTransform { Position = new Vector3(5, 0, 0) }, new DataDecay { DecayProgress = 0.5f } } };
            SavedGame.Load(new DataSaveGame { Version = version, Island = new DataGameObject(), Players = new(), Objects = new() { crate }, SceneObjects = new() });
            Assert.Equal(x, FindCrate().transform.position.x);
            Assert.Equal(0.5f, FindCrate().DecayProgress);
        }

        /// <summary>
        /// Clearing GameToLoad keeps a pending load out of the next test's StartMultiplayer.
        /// </summary>
        public override void Dispose()
        {
            if (m_slot.Exists) m_slot.Delete();
            StartMultiplayer.GameToLoad = null;
            foreach (var crate in Object.FindObjectsByType<PersistentDynamicObject>(FindObjectsSortMode.None)) Object.DestroyImmediate(crate.gameObject);
            if (NetworkManager.singleton != null) Object.DestroyImmediate(NetworkManager.singleton.gameObject);
            foreach (var player in Object.FindObjectsByType<Player>(FindObjectsSortMode.None)) Object.DestroyImmediate(player.gameObject);
            base.Dispose();
        }
    }
}
