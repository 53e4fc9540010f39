using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Dorvoria.Tests.Framework
{
    // Object events, pools and the scheduler, through the game's behaviours.
    [Collection("Engine")]
    public class FrameworkTests : SceneTest
    {
        [Fact]
        public void DeathEventsReachTheMatchingHandlersWhileTheyAreEnabled()
        {
            var go = New("Victim");
            var events = go.AddComponent<GameObjectEvents>();
            var killers = new List<GameObject>();
            var killed = new UnityEvent<GameObject>();
            killed.AddListener(killers.Add);
            // The mask holds only the Lava bit.
            var byLava = Add<KilledByEvent>(go, "m_events", events, "m_killed", killed, "m_damageTypes", new EnumMask<DamageType>(1u << (int)DamageType.Lava));
            go.SetActive(true);
            var killer = New("Killer");
            events.Raise(new DeathEvent(killer, DamageType.Lava));
            events.Raise(new DeathEvent(killer, DamageType.Melee));
            byLava.enabled = false;
            events.Raise(new DeathEvent(killer, DamageType.Lava));
            // Lava gets through, Melee is filtered out, and the disabled handler gets nothing: one
            // killer.
            Assert.Equal(new[] { killer }, killers);
        }

        [Fact]
        public void HandlersWithAPriorityRunBeforeTheOthers()
        {
            var go = New("Victim");
            var events = go.AddComponent<GameObjectEvents>();
            var order = new List<string>();
            var killed = new UnityEvent<GameObject>();
            killed.AddListener(_ => order.Add("killed"));
            var died = new UnityEvent();
            died.AddListener(() => order.Add("died"));
            Add<KilledByEvent>(go, "m_events", events, "m_killed", killed);
            // m_priority 0 makes this handler run before KilledByEvent, which has no priority set.
            Add<DeathEventBehaviour>(go, "m_events", events, "m_event", died, "m_priority", 0);
            go.SetActive(true);
            events.Raise(new DeathEvent(null, DamageType.Heat));
            Assert.Equal(new[] { "died", "killed" }, order);
        }

        [Fact]
        public void AModuleListItemReturnsItsModulesViewToThePoolAndTakesItBackForTheNextModule()
        {
            var view = Add<DrillshipModuleViewUi>(New("Turret view", New("Prefabs")));
            GridModule Turret()
            {
                var module = Add<GridModule>(New("Turret"));
                Add<DrillshipModuleView>(module.gameObject, "m_overrideUiPrefab", view, "m_module", module);
                return module;
            }
            var item = Add<DrillshipModuleWrapperUi>(New("Item"), "m_defaultUi", Add<DrillshipModuleViewUi>(New("Default")));
            item.gameObject.SetActive(true);
            try
            {
                item.SetData(Turret());
                var shown = Assert.Single(item.GetComponentsInChildren<DrillshipModuleViewUi>());
                item.SetData(null);
                // Clearing the data hands the view back to the pool, inactive.
                Assert.False(shown.gameObject.activeSelf);
                var next = Turret();
                item.SetData(next);
                // The pooled instance is reused, not a new one.
                Assert.Same(shown, Assert.Single(item.GetComponentsInChildren<DrillshipModuleViewUi>()));
                Assert.Same(next, shown.Module.Module);
            }
            finally
            {
                // The pool container is destroyed, so later tests start with no pooled views.
                Object.DestroyImmediate(PoolContainer.Instance.gameObject);
            }
        }

        [Fact]
        public void StunsEndInTheOrderTheyAreDueUnlessCancelled()
        {
            var ends = new List<string>();
            StunEffect Stun(string name, float duration)
            {
                var go = New(name);
                var end = new UnityEvent();
                end.AddListener(() => ends.Add(name));
                var stun = Add<StunEffect>(go, "m_events", go.AddComponent<GameObjectEvents>(), "m_onStun", new UnityEvent<float>(), "m_onStunEnd", end);
                go.SetActive(true);
                ((IPersistentBehaviour<DataStun>)stun).Load(new DataStun { StunDuration = duration });
                return stun;
            }
            Stun("long", 0.5f);
            Stun("short", 0.25f);
            Stun("cancelled", 0.1f).enabled = false;
            // 12 frames at 1/60 s is 0.2 s: short of both stuns, though past the cancelled one's
            // 0.1 s.
            RunFrames(12);
            Assert.Empty(ends);
            RunFrames(30);
            // By 42 frames (0.7 s) both stuns are due, the shorter first.
            Assert.Equal(new[] { "short", "long" }, ends);
        }

        [Fact]
        public void ABoardingDroneReturnsWhenItsTimeoutRunsOutUnlessItIsReset()
        {
            var drone = Add<BoardingDrone>(New("Drone"), "m_timeout", 0.5f);
            drone.DeployTo(Add<BoardingDroneLocation>(New("Site")));
            RunFrames(20);
            drone.ResetTimeout();
            // 40 frames (about 0.67 s) is past the first 0.5 s timeout, but only 20 frames since
            // the reset.
            RunFrames(20); // past the first timeout
            Assert.True(drone.IsDeployed && !drone.HasTimeouted);
            RunFrames(20);
            // 40 frames since the reset passes the 0.5 s timeout.
            Assert.True(!drone.IsDeployed && drone.HasTimeouted);
        }

        [Fact]
        public void TheArmorDropEffectFollowsItsCurveUntilItEndsOrIsDisabled()
        {
            var go = New("Player");
            var events = go.AddComponent<GameObjectEvents>();
            var group = go.AddComponent<CanvasGroup>();
            // Alpha follows the curve from 1 at 0 s to 0.5 at 0.5 s.
            var effect = Add<ArmorDropPostprocess>(go, "m_events", events, "m_canvasGroup", group, "m_curve", AnimationCurve.Linear(0, 1, 0.5f, 0.5f));
            go.SetActive(true);
            // The event fires the effect only with no armor left (the last value 0).
            events.Raise(new ArmorChangedEvent(null, 0.5f, null, 0f));
            RunFrames(15);
            // 15 frames is 0.25 s, so the curve gives about 0.75.
            Assert.InRange(group.alpha, 0.7f, 0.8f);
            RunFrames(20);
            // Past the curve's end the alpha returns to 0.
            Assert.Equal(0f, group.alpha);
            events.Raise(new ArmorChangedEvent(null, 0.5f, null, 0.2f)); // armor left: no effect
            Assert.Equal(0f, group.alpha);
            events.Raise(new ArmorChangedEvent(null, 0.5f, null, 0f));
            RunFrames(5);
            effect.enabled = false;
            effect.enabled = true;
            RunFrames(5);
            // Disabling the effect ends it; enabling it again does not restart it.
            Assert.Equal(0f, group.alpha);
        }
    }
}
