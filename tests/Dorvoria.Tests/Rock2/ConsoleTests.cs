using System;
using System.Text;
using Xunit;

namespace Dorvoria.Tests.Rock2
{
    // The console commands and variables the game registers, run from typed lines.
    [Collection("Engine")]
    public class ConsoleTests : SceneTest
    {
        public override void Dispose()
        {
            Console_old.Execute("logInclude 2147483647; logExclude 0");
            base.Dispose();
        }

        [Fact]
        public void ALineRunsEachOfItsCommandsWithItsArguments()
        {
            Console_old.Execute("setLogLevel 3; logExclude");
            Assert.Equal((int)ConsoleLogType.Debug, Console_old.LogExclude.Value);
            Assert.Contains("logExclude: 8 (def: 0)", Log);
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
            Assert.Equal(0, Console_old.LogExclude.Value);
        }

        [Fact]
        public void AConVarIsSetWithinItsRangeAndReadBack()
        {
            Console_old.Execute("logInclude -5");
            Assert.True(ConBase.TryGet(new CharSpan("logInclude".ToCharArray()), out ConVar variable));
            Assert.Equal(0, variable.GetInt());
            Assert.True(variable.SetString(new CharSpan("12".ToCharArray())));
            Console_old.Execute("logInclude");
            Assert.Contains("logInclude: 12 (def: 2147483647)", Log);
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
            ConsoleTest.CogSpeed = 1f;
            Assert.Equal(string.Join(Environment.NewLine, "> ai.cogspeed 3", "ai.cogspeed set to 3", "> ai.cogspeed", "3", "> ai.cogspeed fast",
                "Error setting ai.cogspeed, cannot parse 'fast' as Single", "> nosuch", "Command not found: nosuch", ""), output.ToString());
        }

        [Fact]
        public void LinesTypedOnTheStartsInputRunAsCommands()
        {
            var (code, output) = StartTests.RunStartWithInput("setLogLevel 3\nlogExclude\n", "--frames", "100000");
            Assert.Equal(0, code);
            Assert.Contains("logExclude: 8 (def: 0)", output);
        }
    }
}
