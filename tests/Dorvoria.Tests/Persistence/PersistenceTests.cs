using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Dorvoria.Tests.Persistence
{
    // Saving the state of the game's persistent behaviours into DataGameObject/DataComponent and loading it back.
    [Collection("Engine")]
    public class PersistenceTests : SceneTest
    {
        [Fact]
        public void AStunIsSavedOnlyWhileItLastsAndDataWithoutAComponentIsSkipped()
        {
            var go = New("Stunned");
            var stun = Add<StunEffect>(go, "m_events", go.AddComponent<GameObjectEvents>(), "m_onStun", new UnityEvent<float>(), "m_onStunEnd", new UnityEvent());
            go.SetActive(true);
            // Not stunned: Save returns null and nothing is stored.
            Assert.Null(stun.Save());
            // DataChargeDevice has no matching component: it is logged and skipped, and the stun
            // still loads.
            go.Load(new DataGameObject { Components = { new DataChargeDevice { ChargeLevel = 1 }, new DataStun { StunDuration = 1f } } });
            Assert.Contains(Log, line => line.Contains("no component to load DataChargeDevice"));
            RunFrames(30);
            var saved = Assert.IsType<DataStun>(Assert.Single(go.Save().Components));
            // Thirty frames use about half of the 1 s stun.
            Assert.InRange(saved.StunDuration, 0.45f, 0.55f);
        }
    }
}
