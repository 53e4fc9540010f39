using Xunit;

namespace Dorvoria.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheStartExitsCleanly()
        {
            Assert.Equal(0, Player.Program.Main(new string[0]));
        }
    }
}
