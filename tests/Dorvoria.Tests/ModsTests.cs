using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Steamworks;
using Xunit;

namespace Dorvoria.Tests
{
    // Mods, workshop and achievements with Steam not running (the Steamworks stand-in).
    public class ModsTests
    {
        [Fact]
        public void AchievementsAreCountedOfflineAndStored()
        {
            Achievements.ResetAll();
            Assert.Equal(0, Achievements.CogsKilled.Value);

            int killed = Achievements.CogsKilled.Increment(4);
            Achievements.KillCogs10.AutoProgress(0, killed, 10, 4);
            Assert.True(SteamStats.TryGetAchievement("KILL_COGS_10", out bool done));
            Assert.False(done);

            killed = Achievements.CogsKilled.Increment(6);
            Achievements.KillCogs10.AutoProgress(4, killed, 10, 4);
            Assert.True(SteamStats.TryGetAchievement("KILL_COGS_10", out done));
            Assert.True(done);

            var stored = JObject.Parse(File.ReadAllText(SteamStats.Path));
            Assert.Contains("KILL_COGS_10", stored["Achievements"].ToObject<string[]>());
            int index = Array.IndexOf(stored["IntNames"].ToObject<string[]>(), "COGS_KILLED");
            Assert.Equal(10, stored["IntValues"][index].Value<int>());

            Achievements.ResetAll();
            Assert.True(SteamStats.TryGetAchievement("KILL_COGS_10", out done));
            Assert.False(done);
            Assert.True(Achievements.CogsKilled.TryGetValue(out int value));
            Assert.Equal(0, value);
        }

        [Fact]
        public void WorkshopUploadIsRefusedWithoutSteam()
        {
            var item = WorkshopItem.Empty;
            item.Title = "Drillship";
            item.Path = Directory.CreateTempSubdirectory("dorvoria-upload").FullName;
            var results = new List<LocalMods.UpdateInfo>();

            LocalMods.Upload(item.CreateUpload("first"), null, results.Add);
            item.Id = 42;
            LocalMods.Upload(item.CreateUpload("update"), null, results.Add);
            item.Path = Path.Combine(item.Path, "missing");
            LocalMods.Upload(item.CreateUpload("no content"), null, results.Add);

            Assert.Equal(2, results.Count);
            Assert.All(results, r => Assert.True(r.IOFail && r.Result.m_eResult != EResult.k_EResultOK));
            Assert.Equal(42UL, results[1].Upload.ItemId);
        }

        [Fact]
        public void WorkshopDownloadFailsWithoutSteam()
        {
            var mods = new List<ModDownloader.Input> { new ModDownloader.Input { ModId = 123, Version = 5 }, new ModDownloader.Input { ModId = 0 } };
            using var downloader = new ModDownloader(mods);

            Assert.True(downloader.HasFinished);
            Assert.Equal(ModLoadError.SteamDownloadItemFailed, downloader.Results[0].Error);
            Assert.Equal(ModLoadError.InvalidId, downloader.Results[1].Error);
        }

        [Fact]
        public void LocalModsResolveInLoadOrderWithTheirMultiplayerMode()
        {
            string run = Guid.NewGuid().ToString("N");
            ModId Mod(string name, string manifest)
            {
                var dir = Directory.CreateDirectory(LocalMods.RootDir + "/" + run + name).FullName;
                File.WriteAllText(Path.Combine(dir, ModUtils.ManifestFileName), manifest);
                return new ModId("/" + run + name, name);
            }
            var late = Mod("late", "{ \"MultiplayerMode\": 2, \"LoadGroup\": 1 }");
            var second = Mod("second", "{ \"MultiplayerMode\": 0, \"LoadOrder\": 2 }");
            var first = Mod("first", "{ \"MultiplayerMode\": 1, \"LoadOrder\": 1 }");

            using var resolver = new ModResolver(new[] { late, second, first });

            Assert.True(resolver.HasFinished);
            Assert.False(resolver.HasErrors);
            Assert.Equal(new[] { first, second, late }, Array.ConvertAll(resolver.Results.ToArray(), s => s.Id));
            Assert.Equal(ModMultiplayerMode.ClientOnly, resolver.Results[2].Manifest.MultiplayerMode);
            Assert.Equal(new[] { false, true, false }, Array.ConvertAll(resolver.Results.ToArray(), s => s.RequiredOnClients));

            using var missing = new ModResolver(new[] { new ModId("/" + run + "missing", "missing") });
            Assert.True(missing.HasErrors);
        }

        [Fact]
        public void MultiplayerModesMapToWorkshopTags()
        {
            Assert.Equal(ModMultiplayerMode.ClientOnly, ModUtils.GetMultiplayerMode(new[] { "Mod", "Client" }));
            Assert.Equal(ModMultiplayerMode.ClientServer, ModUtils.GetMultiplayerMode(new[] { "Mod" }));
            Assert.Equal(new[] { "Mod", "Server", "Tools" }, ModUtils.CreateTags("Mod", ModMultiplayerMode.ServerOnly, new[] { "Tools" }));
            Assert.Equal(new[] { "Mod", "Tools" }, ModUtils.CreateTags("Mod", ModMultiplayerMode.Invalid, new[] { "Tools" }));
            Assert.True(ModMultiplayerMode.ClientOnly.IsLocal() && ModMultiplayerMode.ServerOnly.IsLocal());
            Assert.False(ModMultiplayerMode.Both.IsLocal());
        }
    }
}
