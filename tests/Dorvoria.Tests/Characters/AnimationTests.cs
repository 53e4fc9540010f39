/*
 * Scene tests for character animation: an active object's slot that lends its animator parameters
 * to a user and restores them, the open, run, stand-by and close cycle of a packable module's
 * playable graph, and character slots that rebind to a new skeleton. Each test builds its objects
 * with the SceneTest helpers and activates them only once they are set up. It then checks animator
 * values, graph state, playable times and durations, or world positions. The packable tests move
 * the graph on by calling its notification receiver directly rather than by letting clips play
 * out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using UnityEngine.Networking;
using Xunit;
using Engine = UnityEngine.Playables.PlayableExtensions;

namespace Dorvoria.Tests.Characters
{
    // A user entering an active object's slot takes the slot's animator parameters and gets the old ones back when leaving.
    [Collection("Engine")]
    public class ActiveUserAnimationTests : SceneTest
    {
        [Fact]
        public void AUserInASlotTakesItsParametersAndGetsTheOldOnesBackWhenLeaving()
        {
            // The host runs for the whole test. Stopping it in finally means a failed assert
            // cannot leave it running into later tests of the Engine collection.
            var host = New("Network").AddComponent<NetworkManager>();
            host.autoCreatePlayer = false;
            host.StartHost();
            try
            {
                var player = New("Player");
                var user = Add<User>(player);
                var animator = Add<Animator>(player);
                var events = Add<GameObjectEvents>(player);
                Add<ActiveUserAnimation>(player, "m_user", user, "m_userEvents", events, "m_health", Add<Health>(player, "m_events", events), "m_animator", animator);
                player.SetActive(true);
                var seat = New("Seat");
                var users = Add<ActiveUsers>(seat);
                Add<ActiveUserSlots>(seat, "m_userSlots", new[] { new ActiveUserSlots.UserSlot {
                    // Slot parameter values are floats for every type: 1 is expected back as true
                    // for the Bool, and 2 as the Int.
                    Transform = seat.transform, AnimationLayers = new string[0], AnimationOverrides = new ActiveUserSlots.Override[0],
                    AnimationParameters = new[] {
                        new ActiveUserSlots.Parameter { Name = "Sitting", Type = AnimatorControllerParameterType.Bool, Value = 1f },
                        new ActiveUserSlots.Parameter { Name = "Pose", Type = AnimatorControllerParameterType.Int, Value = 2f } } } });
                seat.SetActive(true);
                int sitting = Animator.StringToHash("Sitting"), pose = Animator.StringToHash("Pose");
                // Pose starts at 5, not 0, so that the test can tell a restore from a reset. The
                // slot sets 2 on entry, and leaving must bring back 5.
                animator.SetInteger(pose, 5);

                Assert.True(user.Use(users));
                Assert.True(animator.GetBool(sitting));
                Assert.Equal(2, animator.GetInteger(pose));

                Assert.True(user.Use(null));
                Assert.False(animator.GetBool(sitting));
                Assert.Equal(5, animator.GetInteger(pose));
            }
            finally { host.StopHost(); }
        }
    }

    // A packable module's animation graph: open, run or stand by in a loop, close; notifications come from its finished callbacks.
    [Collection("Engine")]
    public class PackableAnimationTests : SceneTest
    {
        static AnimationClip Clip(float length)
        {
            var clip = new AnimationClip();
            // Sets each clip's length by reflection so it reports a fixed duration. The checks
            // below expect the 1.5 clip to be the opening and the 2 clip to be the stand-by.
            typeof(AnimationClip).GetProperty("length").SetValue(clip, length);
            return clip;
        }

        PackableAnimationGraph NewGraph()
        {
            var graph = new PackableAnimationGraph();
            graph.Create(New("module").AddComponent<Animator>(), Clip(1f), Clip(1.5f), Clip(2f), Clip(0.5f));
            return graph;
        }

        /// <summary>
        /// Hands the notification to the graph as if its active playable had raised it, so the
        /// state moves on without any clip reaching its end.
        /// </summary>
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
            // The opening playable's first input lasts 1.5, the length of the second clip.
            Assert.Equal(1.5, Engine.GetDuration(graph.ActivePlayable.GetInput(0)));

            Notify(graph, Notifications.Opened);
            Assert.Equal(PackableState.Running, graph.CurrentState);
            // Running has no end of its own: its duration stays double.MaxValue until another
            // state is asked for.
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
            // At time 4.5 the 2-second stand-by loop is in its third pass. Asking to close
            // therefore sets its duration to 6.0, the end of that pass, instead of cutting it off.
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
            // Closing after 0.5 of the 1.5 opening leaves the module one third open. Closing then
            // starts at progress 1 - 1/3 ≈ 0.667, compared to three decimals.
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
            // Leaving Running rewinds the run playable to time 0.
            Assert.Equal(0.0, Engine.GetTime(run));
        }
    }

    // A character's slots bind to the slot of a new skeleton; a ParentConstraint slot is placed at the offset in the source's own space.
    [Collection("Engine")]
    public class CharacterSlotTests : SceneTest
    {
        [Fact]
        public void SlotsFollowANewSkeletonAndASlotWithoutAConstraintIsLeftAlone()
        {
            var character = New("Character");
            var animator = Add<Animator>(character);
            var events = Add<GameObjectEvents>(character);
            var holster = New("Holster", character);
            var constraint = Set(holster.AddComponent<ParentConstraint>(),
                "m_Sources", new List<ConstraintSource> { new ConstraintSource() }, "m_TranslationOffsets", new List<Vector3> { new Vector3(0f, 0f, 1f) });
            // Both slots name Back, but only the second has a constraint. The first slot has
            // nothing to move, and the holster position depends on the second.
            var rig = Add<ThirdPersonRig>(character, "m_slots", new[] {
                Add<CharacterSlot>(character, "m_animator", animator, "m_events", events, "m_slotName", "Back"),
                Add<CharacterSlot>(character, "m_animator", animator, "m_events", events, "m_slotName", "Back", "m_constraint", constraint) });
            character.SetActive(true);
            var skeleton = New("Skeleton", character);
            var back = New("Back", skeleton);
            // Back sits at (2,0,0), turned 90° about Y. The offset (0,0,1) in Back's own space
            // points along world +X, so the holster is expected at (3,0,0).
            back.transform.SetPositionAndRotation(new Vector3(2f, 0f, 0f), Quaternion.Euler(0f, 90f, 0f));
            Add<CharacterSkeletonSlots>(skeleton).Slots = new[] { new CharacterSkeletonSlots.Element { Name = "Back", Slot = back.transform } };

            // After the skeleton change reaches the slots, the rig evaluation applies the
            // constraint. The final distance is compared to 0 with three decimals.
            events.Raise(new SkeletonChangedEvent { Skeleton = skeleton.transform });
            rig.EvaluateCharacterSlotTransforms();

            Assert.Equal(0f, Vector3.Distance(new Vector3(3f, 0f, 0f), holster.transform.position), 3);
        }
    }
}
