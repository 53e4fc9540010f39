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
            var dll = Path.Combine(Path.GetDirectoryName(typeof(StartTests).Assembly.Location), "Dorvoria.dll");
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = input != null, UseShellExecute = false };
            info.ArgumentList.Add(dll);
            foreach (var a in args) info.ArgumentList.Add(a);
            info.WorkingDirectory = workDir;
            using var p = Process.Start(info);
            if (input != null) { p.StandardInput.Write(input); p.StandardInput.Close(); }
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(120000), "the start did not exit");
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
            var (code, output) = RunStart("--frames", "30", "+load", "no-such-save");
            Assert.Equal(0, code);
            Assert.Contains("Game startup time", output);
            Assert.Contains("30 frames run", output);
        }
    }
}
