using UnityEngine;
using Xunit;

namespace Dorvoria.Tests
{
    // The engine stand-in keeps its state per process: its tests run one at a time, after the player started as the start does it.
    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<EngineFixture> { }

    public sealed class EngineFixture
    {
        /// <summary>
        /// Runs once for the whole collection, before its first test.
        /// </summary>
        public EngineFixture() => PlayerLoopRunner.Boot(typeof(ConBase).Assembly, "Tests", null);
    }
}
