using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Dorvoria.Tests.Persistence
{
    // Saved games through SavedGame. The island scene holds the island and the start of the host; a crate made from an exposed
    // prefab is saved with the game and made again on load. The prefabs stand apart from the scene, as assets do.
    [Collection("Engine")]
    public class SavedGameTests : SceneTest
    {
        private static readonly GUID CrateId = GUID.Parse("5a1e0c7e5a1e0c7e5a1e0c7e5a1e0c7e");
        private readonly SavedGame m_slot = new SavedGame("tests-saved-game");
        private readonly NetworkManager m_manager;
        private readonly GameObject m_crate;

        public SavedGameTests()
        {
            var prefabs = New("Prefabs");
            Object.DontDestroyOnLoad(prefabs);
            var player = New("Player", prefabs);
            player.AddComponent<NetworkIdentity>(); player.AddComponent<Player>(); player.AddComponent<TrainCrewMember>();
            m_manager = Add<DorvoriaNetworkManager>(New("NetworkManager", prefabs), "m_PlayerPrefab", player);
            m_crate = New("Crate", prefabs);
            Add<ExposedPrefab>(m_crate, "m_assetId", CrateId);
            m_crate.AddComponent<PersistentDynamicObject>(); m_crate.AddComponent<DecayBehaviour>();
            RuntimeAssetDatabase.Add(m_crate);
        }

        private void OpenIsland()
        {
            var start = New("Start");
            Add<StartMultiplayer>(start, "m_managerPrefab", m_manager);
            Add<Island>(New("Island"));
            start.SetActive(true);
            RunFrames(1);
        }

        private DecayBehaviour FindCrate() => Assert.Single(Object.FindObjectsByType<DecayBehaviour>(FindObjectsSortMode.None));

        // Loading reloads the scene and reads the save as the game to load, which the server loads when it starts.
        [Fact]
        public void AGameSavedInItsSlotIsLoadedBackIntoTheReloadedScene()
        {
            OpenIsland();
            var crate = Object.Instantiate(m_crate, new Vector3(1, 2, 3), Quaternion.identity);
            crate.GetComponent<DecayBehaviour>().DecayProgress = 0.25f;
            m_slot.Save();
            crate.GetComponent<DecayBehaviour>().DecayProgress = 0.75f;

            Assert.True(m_slot.TryLoad(loadIncompatible: false, applyMods: false));
            RunFrames(2);
            Assert.True(crate == null);
            OpenIsland();
            Assert.Equal(0.25f, FindCrate().DecayProgress);
            Assert.Equal(new Vector3(1, 2, 3), FindCrate().transform.position);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("{ not a saved game")]
        public void AMissingOrUnreadableSaveIsRefused(string contents)
        {
            if (contents != null)
            {
                Directory.CreateDirectory(SavedGame.Directory);
                File.WriteAllText(m_slot.Path, contents);
            }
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
            OpenIsland();
            var crate = new DataDynamicGameObject { ObjectId = CrateId.ToString(), IsEnabled = true, Components = { new DataTransform { Position = new Vector3(5, 0, 0) }, new DataDecay { DecayProgress = 0.5f } } };
            SavedGame.Load(new DataSaveGame { Version = version, Island = new DataGameObject(), Players = new(), Objects = new() { crate }, SceneObjects = new() });
            Assert.Equal(x, FindCrate().transform.position.x);
            Assert.Equal(0.5f, FindCrate().DecayProgress);
        }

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
