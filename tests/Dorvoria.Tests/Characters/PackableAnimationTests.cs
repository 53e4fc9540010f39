using UnityEngine;
using UnityEngine.Playables;
using Xunit;
using Engine = UnityEngine.Playables.PlayableExtensions;

namespace Dorvoria.Tests.Characters
{
    // A packable module's animation graph: open, run or stand by in a loop, close; notifications come from its finished callbacks.
    public class PackableAnimationTests
    {
        static AnimationClip Clip(float length)
        {
            var clip = new AnimationClip();
            typeof(AnimationClip).GetProperty("length").SetValue(clip, length);
            return clip;
        }

        static PackableAnimationGraph NewGraph()
        {
            var graph = new PackableAnimationGraph();
            graph.Create(new GameObject("module").AddComponent<Animator>(), Clip(1f), Clip(1.5f), Clip(2f), Clip(0.5f));
            return graph;
        }

        static void Notify(PackableAnimationGraph graph, Notification notification) =>
            ((INotificationReceiver)graph).OnNotify(graph.ActivePlayable, notification, null);

        [Fact]
        public void AModuleOpensRunsAndClosesAgain()
        {
            var graph = NewGraph();
            Assert.Equal(PackableState.Closed, graph.CurrentState);

            graph.TransitionToState(PackableState.Running);
            Assert.Equal(PackableState.Opening, graph.CurrentState);
            Assert.True(graph.Graph.IsPlaying());
            Assert.Equal(1.5, Engine.GetDuration(graph.ActivePlayable.GetInput(0)));

            Notify(graph, Notifications.Opened);
            Assert.Equal(PackableState.Running, graph.CurrentState);
            Assert.Equal(double.MaxValue, Engine.GetDuration(graph.ActivePlayable));

            graph.TransitionToState(PackableState.Closed);
            Assert.Equal(PackableState.Closing, graph.CurrentState);
            Notify(graph, Notifications.Closed);
            Assert.Equal(PackableState.Closed, graph.CurrentState);
            Assert.False(graph.Graph.IsPlaying());
        }

        [Fact]
        public void ALoopingStateFinishesItsLoopBeforeClosing()
        {
            var graph = NewGraph();
            graph.SetState(PackableState.StandBy);
            var standby = graph.ActivePlayable;
            Engine.SetTime(standby, 4.5);

            graph.TransitionToState(PackableState.Closed);

            Assert.Equal(6.0, Engine.GetDuration(standby));
            Assert.Equal(PackableState.Closing, graph.CurrentState);
        }

        [Fact]
        public void OpeningTurnsBackWhenClosedHalfway()
        {
            var graph = NewGraph();
            bool targetChanged = false;
            graph.StateChanged += target => targetChanged |= target;

            graph.TransitionToState(PackableState.StandBy);
            Engine.SetTime(graph.ActivePlayable, 0.5);
            graph.TransitionToState(PackableState.Closed);

            Assert.True(targetChanged);
            Assert.Equal(PackableState.Closing, graph.CurrentState);
            Assert.Equal(1f - 0.5f / 1.5f, graph.StateProgress, 3);
        }

        [Fact]
        public void SwitchingFromRunToStandByStopsTheRun()
        {
            var graph = NewGraph();
            graph.SetState(PackableState.Running);
            var run = graph.ActivePlayable;
            Engine.SetTime(run, 0.3);

            graph.TransitionToState(PackableState.StandBy);

            Assert.Equal(PackableState.StandBy, graph.CurrentState);
            Assert.Equal(0.0, Engine.GetTime(run));
        }
    }
}
