using System;
using System.Text;
using Xunit;

namespace Dorvoria.Tests.Framework
{
    // The console commands and variables the game registers, run from typed lines.
    [Collection("Engine")]
    public class ConsoleTests : SceneTest
    {
        public override void Dispose()
        {
            // Sets back every variable these tests change; fov's default is 75.
            Console_old.Execute("logExclude 0; g.ts 1; fov 75");
            base.Dispose();
        }

        [Theory]
        [InlineData("nosuch 1", "Unknown command: nosuch")]
        [InlineData("setLogLevel \"1 2\"", "Argument 0 (level) error: Expected Int32")]
        [InlineData("setLogLevel 1 2", "Usage: setLogLevel <level>")]
        [InlineData("logExclude x", "Error parsing 'x' to Int32: invalid format")]
        public void UnknownCommandsAndBadArgumentsAreReported(string line, string report)
        {
            Console_old.Execute(line);
            Assert.Contains(report, Log);
            // A failed command leaves logExclude at its default 0.
            Assert.Equal(0, Console_old.LogExclude.Value);
        }

        [Fact]
        public void AConVarIsKeptWithinItsRange()
        {
            // Neither 8 nor −5 is kept: the value shown stays 0.
            Console_old.Execute("logExclude 8; logExclude -5; logExclude");
            Assert.Contains("logExclude: 0 (def: 0)", Log);
        }

        [Fact]
        public void IncrementVarAddsToAVariableAndWrapsItOnlyWithinGivenBounds()
        {
            // 2 + 1.5 = 3.5 with no bounds given. 100 + 20 = 120 passes 110, so it wraps within
            // 60..110 to 120 − 110 + 60 = 70.
            Console_old.Execute("g.ts 2; incrementvar g.timeScale 1.5; g.timeScale; fov 100; incrementvar fov 20 60 110; fov");
            Assert.Contains("g.timeScale: 3.5 (def: 1)", Log);
            Assert.Contains("fov: 70 (def: 75)", Log);
        }

        [Fact]
        public void TheGameConsoleSetsAndShowsItsVariables()
        {
            var output = new StringBuilder();
            Action<StringBuilder> write = text => output.Append(text);
            global::Console.Output += write;
            foreach (var line in new[] { "ai.cogspeed 3", "ai.cogspeed", "ai.cogspeed fast", "nosuch" })
                global::Console.Execute(line);
            global::Console.Output -= write;
            Assert.Equal(3f, ConsoleTest.CogSpeed);
            // The value is static, so it is reset before later tests.
            ConsoleTest.CogSpeed = 1f;
            // "fast" fails to parse and leaves the value at 3.
            Assert.Equal(string.Join(Environment.NewLine, "> ai.cogspeed 3", "ai.cogspeed set to 3", "> ai.cogspeed", "3", "> ai.cogspeed fast",
                "Error setting ai.cogspeed, cannot parse 'fast' as Single", "> nosuch", "Command not found: nosuch", ""), output.ToString());
        }

        [Fact]
        public void ALineTypedOnTheStartsInputRunsEachOfItsCommands()
        {
            var (code, output) = StartTests.RunStartWithInput("setLogLevel 3; logExclude\n", "--frames", "100000");
            Assert.Equal(0, code);
            Assert.Contains("logExclude: 8 (def: 0)", output);
        }
    }
}
