using UnityEngine;
using Xunit;

namespace Dorvoria.Tests.Characters
{
    // The animator parameter helpers, as a user's slot applies its parameters and puts the old values back.
    public class AnimatorParameterTests
    {
        static Animator NewAnimator() => new GameObject("user").AddComponent<Animator>();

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
}
