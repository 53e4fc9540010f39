/*
 * Runs the built game as a separate dotnet process in a temporary working directory and checks its
 * exit code and console output. RunStart and RunStartWithInput each create a fresh temp folder and
 * hand off to RunStartIn, which launches Dorvoria.dll with the given arguments. Tests that need
 * files in place, such as mod folders, options, saves or localization, build the directory first,
 * call RunStartIn directly, and delete the folder afterwards. Each test limits the run with
 * "--frames 30".
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Dorvoria.Tests
{
    // The start, run as the program runs: one player per process, as with Unity.
    public class StartTests
    {
        internal static (int code, string output) RunStart(params string[] args) => RunStartWithInput(null, args);

        // With input, the lines are typed on the start's standard input.
        internal static (int code, string output) RunStartWithInput(string input, params string[] args) =>
            RunStartIn(Directory.CreateTempSubdirectory("dorvoria-start").FullName, input, args);

        // In the given working directory (the player's data folders are under it).
        internal static (int code, string output) RunStartIn(string workDir, string input, params string[] args)
        {
            // The game's dll is expected in the same folder as the test assembly, and it is
            // started through "dotnet" rather than run directly.
            var dll = Path.Combine(Path.GetDirectoryName(typeof(StartTests).Assembly.Location), "Dorvoria.dll");
            // Standard input is redirected only when input is given. Otherwise the child process
            // inherits the test runner's input.
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = input != null, UseShellExecute = false };
            info.ArgumentList.Add(dll);
            // ArgumentList passes each entry as its own argument, so a value containing spaces
            // still reaches the game as one argument.
            foreach (var a in args) info.ArgumentList.Add(a);
            info.WorkingDirectory = workDir;
            using var p = Process.Start(info);
            // Closing standard input after writing tells the start that input has ended, so it
            // does not wait for more lines.
            if (input != null) { p.StandardInput.Write(input); p.StandardInput.Close(); }
            // Standard error is read asynchronously while standard output is drained below.
            // Reading the two streams one after the other could stall if the unread pipe's buffer
            // fills.
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            // Waits at most 120000 ms, which is two minutes, so a start that hangs fails the test
            // instead of blocking it.
            Assert.True(p.WaitForExit(120000), "the start did not exit");
            // Standard error is appended after standard output. Assertions see the text of both
            // streams but not the order in which they were written.
            return (p.ExitCode, output + err.Result);
        }

        [Fact]
        public void TheNewGameScreenArgumentOpensTheNewGameScreen()
        {
            var (code, output) = RunStart("--frames", "30", "-newgame_screen");
            Assert.Equal(0, code);
            Assert.Contains("Main menu: the new-game screen is open", output);
        }

        [Fact]
        public void LoadingASaveThatDoesNotExistFallsBackToTheMenu()
        {
            // A save name that does not exist still gives exit code 0 and runs all 30 frames.
            var (code, output) = RunStart("--frames", "30", "+load", "no-such-save");
            Assert.Equal(0, code);
            Assert.Contains("Game startup time", output);
            Assert.Contains("30 frames run", output);
        }

        // In a player folder with a local mod that has a data patch.
        [Fact]
        public void TheMenuLoadsTheGameDataAppliesTheModsPatchesAndRunsThePlusCommands()
        {
            var dir = Directory.CreateTempSubdirectory("dorvoria-start").FullName;
            var mod = Directory.CreateDirectory(Path.Combine(dir, "PersistentData/LocalMods/patcher")).FullName;
            File.WriteAllText(Path.Combine(mod, ModUtils.ManifestFileName), "{ \"MultiplayerMode\": 2 }");
            // An empty patch file should be reported as applied with no changed assets.
            File.WriteAllText(Path.Combine(mod, "speed.patch.json"), "{}");
            File.WriteAllText(Path.Combine(dir, "PersistentData/mods.json"), "{ \"m_mods\": [ { \"LocalDir\": \"/patcher\", \"Title\": \"Patcher\" } ] }");

            var (code, output) = RunStartIn(dir, null, "--frames", "30", "+echo", "hi");

            Assert.Equal(0, code);
            Assert.Contains("Game data bundles configs loaded and applied", output);
            Assert.Contains("Applied empty content patch (no changed assets): speed.patch", output);
            // Carriage returns are removed so the echoed line matches under either line-ending
            // style.
            Assert.Contains("\nhi\n", output.Replace("\r", ""));
            Directory.Delete(dir, true);
        }

        // Two starts after a language was saved in the options: first without its file, then with it and a saved game.
        [Fact]
        public void TheNextStartTakesTheSavedLanguageAndSkipPreloadLeavesTheDataToAGamesLoad()
        {
            var dir = Directory.CreateTempSubdirectory("dorvoria-start").FullName;
            var localization = Directory.CreateDirectory(Path.Combine(dir, "Dorvoria_Data/StreamingAssets/Localization")).FullName;
            Directory.CreateDirectory(Path.Combine(dir, "PersistentData/Saves"));
            // No xx.json exists yet, so the first start should fall back to 'en'.
            File.WriteAllText(Path.Combine(dir, "PersistentData/options.json"), "{ \"m_version\": 3, \"m_languageCode\": \"xx\" }");
            File.WriteAllText(Path.Combine(dir, "PersistentData/Saves/game.sav"), "{ \"$type\": \"DataSaveGame, Assembly-CSharp\", \"Version\": \"1.33.156\", "
                + "\"Scene\": \"Island\", \"Settings\": { \"$type\": \"DataGameSettings, Assembly-CSharp\" } }");

            // With -skip-preload, the menu start should not load the game data.
            var (_, menu) = RunStartIn(dir, null, "--frames", "30", "-skip-preload");
            File.WriteAllText(Path.Combine(localization, "xx.json"), "{ \"language.name\": \"Xx\" }");
            var (code, load) = RunStartIn(dir, null, "--frames", "30", "-skip-preload", "+load", "game");

            Assert.Contains("Language 'xx' not found, using 'en'", menu);
            Assert.DoesNotContain("Language 'xx' not found", load);
            Assert.DoesNotContain("Game data bundles configs loaded", menu);
            // IndexOf returns -1 when text is missing, so this check also fails if the data line
            // never appears. It passes only if the data loads after "Loading: game".
            Assert.True(load.IndexOf("Game data bundles configs loaded and applied") > load.IndexOf("Loading: game"));
            Assert.Equal(0, code);
            Assert.Contains("Loading: game", load);
            Directory.Delete(dir, true);
        }
    }
}
