/*
 * Tests of mod loading, workshop tags and uploads, workshop downloads, crew weight patches and an
 * offline achievement, all run with Steam unavailable. The first test starts the game in a
 * temporary folder and checks the log lines it prints for each configured mod. The others call the
 * mod resolver, downloader, tag helpers, publishing and achievements directly and check their
 * results, the weights or the log.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Dorvoria.Tests.Mods
{
    // Mods, workshop and achievements with Steam not running (the Steamworks stand-in).
    [Collection("Engine")]
    public class ModsTests : SceneTest
    {
        [Fact]
        public void TheConfiguredModsLoadAndTheOnesThatCannotAreReported()
        {
            // A temporary folder stands in for the game's data folder; only "good" gets a mod
            // folder with a manifest.
            var dir = Directory.CreateTempSubdirectory("dorvoria-mods").FullName;
            var mod = Directory.CreateDirectory(Path.Combine(dir, "PersistentData/LocalMods/good")).FullName;
            File.WriteAllText(Path.Combine(mod, ModUtils.ManifestFileName),
                "{ \"MultiplayerMode\": 2, \"RuntimeInit\": [ { \"LoadType\": 0, \"TypeName\": \"NoSuchType\", \"MethodName\": \"Init\" } ] }");
            // Four entries: a local mod that exists, a local one without a folder, a workshop id,
            // and an entry with neither folder nor id.
            File.WriteAllText(Path.Combine(dir, "PersistentData", "mods.json"), "{ \"m_mods\": [ { \"LocalDir\": \"/good\", \"Title\": \"Good\" }, "
                + "{ \"LocalDir\": \"/gone\", \"Title\": \"Gone\" }, { \"Id\": 123, \"Title\": \"Workshop\" }, { \"Title\": \"NoId\" } ] }");

            // The game is run for ten frames and its exit code and output are checked.
            var (code, output) = StartTests.RunStartIn(dir, null, "--frames", "10");

            Assert.Equal(0, code);
            // A runtime init whose type is missing is reported, but the mod still counts as
            // loaded.
            foreach (var line in new[] { "Mod loaded: 0, /good [Good]", "Mod loading failed: FileNotFound, 0, /gone [Gone]", "Mod loading failed: SteamNotAvailable, 123 [Workshop]",
                "Mod loading failed: InvalidId, 0 [NoId]", "LocalMods: True, SupportsMultiplayer: True", "runtime init method, type not found: 0, /good [Good], NoSuchType" })
                Assert.Contains(line, output);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void LocalModsResolveInLoadOrderWithTheirMultiplayerMode()
        {
            // A fresh folder name per run, so mods left by other runs do not mix in.
            string run = "/" + Guid.NewGuid().ToString("N");
            ModId Mod(string name, string manifest)
            {
                var path = Directory.CreateDirectory(LocalMods.RootDir + run + "/" + name).FullName;
                File.WriteAllText(Path.Combine(path, ModUtils.ManifestFileName), manifest);
                return new ModId(run + "/" + name, name);
            }
            // LoadGroup 1 puts "late" after the other two, whatever their LoadOrder; within group
            // 0, LoadOrder 1 comes before 2.
            var late = Mod("late", "{ \"MultiplayerMode\": 2, \"LoadGroup\": 1 }");
            var second = Mod("second", "{ \"MultiplayerMode\": 0, \"LoadOrder\": 2 }");
            var first = Mod("first", "{ \"MultiplayerMode\": 1, \"LoadOrder\": 1 }");
            try
            {
                using var resolver = new ModResolver(new[] { late, second, first, new ModId(run + "/missing", "missing") });
                Assert.True(resolver.HasFinished);
                var results = resolver.Results.ToArray();
                Assert.Equal(new[] { first, second, late }, results.Where(s => s.Error == ModLoadError.None).Select(s => s.Id));
                // Following the manifests, mode 0 (second) is required on clients and modes 1
                // (first) and 2 (late) are not.
                Assert.Equal(new[] { false, true, false }, results.Where(s => s.Error == ModLoadError.None).Select(s => s.RequiredOnClients));
                // The mod without a folder fails on its own, without stopping the others.
                Assert.NotEqual(ModLoadError.None, results.Single(s => s.Id.DebugName == "missing").Error);
            }
            finally
            {
                Directory.Delete(LocalMods.RootDir + run, true);
            }
        }

        [Fact]
        public void MultiplayerModesMapToWorkshopTags()
        {
            // A "Client" tag gives ClientOnly; no mode tag gives ClientServer.
            Assert.Equal(ModMultiplayerMode.ClientOnly, ModUtils.GetMultiplayerMode(new[] { "Mod", "Client" }));
            Assert.Equal(ModMultiplayerMode.ClientServer, ModUtils.GetMultiplayerMode(new[] { "Mod" }));
            // ServerOnly adds "Server" after the first tag and before the extra tags; Invalid adds
            // no mode tag.
            Assert.Equal(new[] { "Mod", "Server", "Tools" }, ModUtils.CreateTags("Mod", ModMultiplayerMode.ServerOnly, new[] { "Tools" }));
            Assert.Equal(new[] { "Mod", "Tools" }, ModUtils.CreateTags("Mod", ModMultiplayerMode.Invalid, new[] { "Tools" }));
        }

        [Fact]
        public void PublishingAModIsRefusedWithoutSteam()
        {
            var item = WorkshopItem.Empty;
            item.LocalDir = "/drillship";
            item.Title = "Drillship";
            item.Path = Directory.CreateTempSubdirectory("dorvoria-upload").FullName;
            // Without an id the upload starts by creating an item, which Steam refuses.
            ModManagerUi.PublishMod(item);
            item.Id = 42; // an update asks Steam for the item first
            ModManagerUi.PublishMod(item);
            item.Path += "/missing"; // no content: nothing to upload
            ModManagerUi.PublishMod(item);

            // The text between the parentheses of each refusal names the Steam call, one per
            // upload that reached Steam.
            Assert.Equal(new[] { "CreateItemResult_t", "SteamUGCQueryCompleted_t" },
                Log.Where(l => l.StartsWith("Steam call refused") && l.EndsWith("Steam is not available")).Select(l => l.Split('(', ')')[1]));
            // The second comma-separated field of each finished upload is its id: 0 for the new
            // item and 42 for the update; the upload without content logs neither line.
            Assert.Equal(new[] { "0", "42" }, Log.Where(l => l.StartsWith("Mod Drillship") && l.Contains("upload finished")).Select(l => l.Split(", ")[1]));
        }

        [Fact]
        public void WorkshopDownloadFailsWithoutSteam()
        {
            // An id of 0 is rejected as invalid without asking Steam; id 123 fails at the
            // download.
            var mods = new[] { new ModDownloader.Input { ModId = 123, Version = 5 }, new ModDownloader.Input { ModId = 0 } };
            using var downloader = new ModDownloader(mods.ToList());

            Assert.True(downloader.HasFinished);
            Assert.Equal(ModLoadError.SteamDownloadItemFailed, downloader.Results[0].Error);
            Assert.Equal(ModLoadError.InvalidId, downloader.Results[1].Error);
        }

        [Fact]
        public void RevertingACrewModifierBringsBackTheOriginalWeights()
        {
            var (cog, miner) = (Add<Agent>(New("Cog")), Add<Agent>(New("Miner")));
            var attack = UnityEngine.ScriptableObject.CreateInstance<AttackCogGroup>();
            var crew = UnityEngine.ScriptableObject.CreateInstance<CrewDefinition>();
            // Cog and miner weigh 1 each, with a total of 2.
            crew.Groups = new[] { new CrewGroupDefinition { GroupType = attack, TotalWeight = 2f, Prefabs = new[]
            {
                new CrewGroupDefinition.AgentEntry { AgentPrefab = cog, Weight = 1f }, new CrewGroupDefinition.AgentEntry { AgentPrefab = miner, Weight = 1f },
            } } };
            var modifier = UnityEngine.ScriptableObject.CreateInstance<CogDrillshipCrewModifier>();
            modifier.CrewDefinitions = new[] { crew };
            // The attack weight of 3 is set for the cog only; the other two groups get -1.
            modifier.CrewWeights = new[] { new CogDrillshipCrewModifier.CrewWeight { CrewPrefab = cog.gameObject, AttackGroupWeight = 3f, DefenseGroupWeight = -1f, WorkGroupWeight = -1f } };
            try
            {
                // Cog 3 against miner 1 gives 3 / 4 = 0.75 and 1 / 4 = 0.25, with the total now 1.
                modifier.Init();
                Assert.Equal(new[] { 0.75f, 0.25f }, crew.Groups[0].Prefabs.Select(p => p.Weight));
                Assert.Equal(1f, crew.Groups[0].TotalWeight);
                // Undoing the patch puts back both the weights and the total of 2.
                ContentPatch.RevertLast();
                Assert.Equal(new[] { 1f, 1f }, crew.Groups[0].Prefabs.Select(p => p.Weight));
                Assert.Equal(2f, crew.Groups[0].TotalWeight);
            }
            finally
            {
                // Destroyed in finally so the assets go even when an assertion fails.
                foreach (var asset in new UnityEngine.Object[] { attack, crew, modifier }) UnityEngine.Object.DestroyImmediate(asset);
            }
        }

        [Fact]
        public void DestroyedStructuresAreCountedOfflineUntilTheAchievementIsWon()
        {
            // Won only when the achievement can be read and is set.
            bool Won() => SteamStats.TryGetAchievement("DESTROY_STRUCTURES", out bool won) && won;
            Achievements.ResetAll();
            var go = New("Structure");
            var events = go.AddComponent<GameObjectEvents>();
            Add<StructureDeathAchievement>(go, "m_events", events);
            go.SetActive(true);

            // The achievement is still open before each death, up to the last one.
            for (int i = 0; i < Achievements.DestroyStructuresAmount; i++)
            {
                Assert.False(Won());
                events.Raise(new DeathEvent(null, DamageType.Explosive));
            }

            Assert.True(Won());
            // The count reaches 3 and the won achievement is written to the offline stats file.
            Assert.Equal(3, Achievements.StructuresDestroyed.Value);
            Assert.Contains("DESTROY_STRUCTURES", File.ReadAllText(SteamStats.Path));
            // Resetting clears both the achievement and the counter.
            Achievements.ResetAll();
            Assert.False(Won());
            Assert.Equal(0, Achievements.StructuresDestroyed.Value);
        }
    }
}
