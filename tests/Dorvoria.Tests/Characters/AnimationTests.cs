using UnityEngine;
using UnityEngine.Playables;
using Xunit;
using Engine = UnityEngine.Playables.PlayableExtensions;

namespace Dorvoria.Tests.Characters
{
    // The animator parameter helpers, as a user's slot applies its parameters and puts the old values back.
    [Collection("Engine")]
    public class AnimatorParameterTests : SceneTest
    {
        Animator NewAnimator() => New("user").AddComponent<Animator>();

        [Fact]
        public void ASlotParameterIsAppliedAndTheOriginalValuePutBack()
        {
            var animator = NewAnimator();
            int hash = Animator.StringToHash("Sitting");
            animator.SetFloat(hash, 0.25f);

            float original = animator.GetParameterValue(hash, AnimatorControllerParameterType.Float);
            animator.SetParameterValue(hash, AnimatorControllerParameterType.Float, 1f);
            Assert.Equal(1f, animator.GetFloat(hash));

            animator.SetParameterValue(hash, AnimatorControllerParameterType.Float, original);
            Assert.Equal(0.25f, animator.GetFloat(hash));
        }

        [Fact]
        public void EachParameterTypeIsReadAndWrittenAsAFloat()
        {
            var animator = NewAnimator();
            int hash = Animator.StringToHash("P");

            animator.SetParameterValue(hash, AnimatorControllerParameterType.Int, 2.6f);
            Assert.Equal(3, animator.GetInteger(hash));
            Assert.Equal(3f, animator.GetParameterValue(hash, AnimatorControllerParameterType.Int));

            animator.SetParameterValue(hash, AnimatorControllerParameterType.Bool, 0.5f);
            Assert.True(animator.GetBool(hash));
            Assert.Equal(1f, animator.GetParameterValue(hash, AnimatorControllerParameterType.Bool));
            animator.SetParameterValue(hash, AnimatorControllerParameterType.Bool, 0f);
            Assert.Equal(0f, animator.GetParameterValue(hash, AnimatorControllerParameterType.Bool));

            animator.SetParameterValue(hash, AnimatorControllerParameterType.Trigger, 1f);
            Assert.Equal(1f, animator.GetParameterValue(hash, AnimatorControllerParameterType.Trigger));
            animator.SetParameterValue(hash, AnimatorControllerParameterType.Trigger, 0f);
            Assert.Equal(0f, animator.GetParameterValue(hash, AnimatorControllerParameterType.Trigger));
        }

        [Fact]
        public void AControllerIsSwitchedOnlyWhenItChangesOrARefreshIsForced()
        {
            var animator = NewAnimator();
            var tool = new RuntimeAnimatorController();

            Assert.True(animator.SwitchController(tool));
            Assert.Same(tool, animator.runtimeAnimatorController);
            Assert.False(animator.SwitchController(tool));
            Assert.True(animator.SwitchController(tool, forceRefresh: true));
            Assert.True(animator.SwitchController(null));
            Assert.Null(animator.runtimeAnimatorController);
        }

        [Fact]
        public void OverrideControllersShareTheParametersOfTheirBaseController()
        {
            var baseController = new RuntimeAnimatorController();
            var skin = new AnimatorOverrideController(new AnimatorOverrideController(baseController));

            Assert.Same(baseController, AnimatorExtensions.GetBaseController(skin));
            Assert.Same(baseController, AnimatorExtensions.GetBaseController(baseController));
        }

        [Fact]
        public void TheBaseLayerStateIsFoundByItsHash()
        {
            var animator = NewAnimator();
            animator.Play(AnimatorHash.Surface, 0, 1f);

            Assert.True(animator.HasState(AnimatorHash.Surface));
            Assert.False(animator.HasState(AnimatorHash.Underground));
        }
    }

    // A packable module's animation graph: open, run or stand by in a loop, close; notifications come from its finished callbacks.
    [Collection("Engine")]
    public class PackableAnimationTests : SceneTest
    {
        static AnimationClip Clip(float length)
        {
            var clip = new AnimationClip();
            typeof(AnimationClip).GetProperty("length").SetValue(clip, length);
            return clip;
        }

        PackableAnimationGraph NewGraph()
        {
            var graph = new PackableAnimationGraph();
            graph.Create(New("module").AddComponent<Animator>(), Clip(1f), Clip(1.5f), Clip(2f), Clip(0.5f));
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
