using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Dorvoria.Tests.Persistence
{
    // Saving the state of the game's persistent behaviours into DataGameObject/DataComponent and loading it back.
    [Collection("Engine")]
    public class PersistenceTests : SceneTest
    {
        private (ChargeDevice, DecayBehaviour) Build(string name)
        {
            var go = New(name);
            var device = Add<ChargeDevice>(go, "m_chargeAdded", new UnityEvent());
            var decay = Add<DecayBehaviour>(New("Hull", go));
            go.SetActive(true);
            return (device, decay);
        }

        [Fact]
        public void AnObjectAndItsChildrenAreSavedAndLoadedBack()
        {
            var (device, decay) = Build("Saved");
            device.ChargeLevel = 0.5f;
            decay.DecayProgress = 0.25f;
            var data = device.gameObject.Save("crate");
            Assert.Equal(new[] { typeof(DataChargeDevice), typeof(DataDecay) }, data.Components.Select(c => c.GetType()));

            var (loadedDevice, loadedDecay) = Build("Loaded");
            loadedDevice.gameObject.Load(data);
            Assert.Equal(0.5f, loadedDevice.ChargeLevel);
            Assert.Equal(0.25f, loadedDecay.DecayProgress, 4);
        }

        [Fact]
        public void AStunIsSavedOnlyWhileItLastsAndDataWithoutAComponentIsSkipped()
        {
            var go = New("Stunned");
            var stun = Add<StunEffect>(go, "m_events", go.AddComponent<GameObjectEvents>(), "m_onStun", new UnityEvent<float>(), "m_onStunEnd", new UnityEvent());
            go.SetActive(true);
            Assert.Null(stun.Save());
            go.Load(new DataGameObject { Components = { new DataChargeDevice { ChargeLevel = 1 }, new DataStun { StunDuration = 1f } } });
            Assert.Contains(Log, line => line.Contains("no component to load DataChargeDevice"));
            RunFrames(30);
            var saved = Assert.IsType<DataStun>(Assert.Single(go.Save().Components));
            Assert.InRange(saved.StunDuration, 0.45f, 0.55f);
        }
    }
}
