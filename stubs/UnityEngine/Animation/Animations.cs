// Stand-in for UnityEngine.Animations: animation playables and outputs hold their data in the graph (nothing is evaluated);
// stream handles read and write the bound Transforms directly; constraints hold their sources and offsets.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    public interface IAnimationJob
    {
    }

    // Implemented by components that show a preview graph in the editor's Animation window.
    public interface IAnimationWindowPreview
    {
        void StartPreview();
        void StopPreview();
        void UpdatePreviewGraph(PlayableGraph graph);
        Playable BuildPreviewGraph(PlayableGraph graph, Playable inputPlayable);
    }

    public enum CustomStreamPropertyType { Float = 5 }

    public struct AnimationStream
    {
        public float deltaTime => 0f; // nothing is evaluated
        /// <summary>
        /// Gives back this same stream for any index, whereas Unity gives the stream of the input
        /// connected at that index.
        /// </summary>
        public AnimationStream GetInputStream(int index) => this;
        public AnimationHumanStream AsHuman() => default;
    }

    public struct AnimationHumanStream
    {
        // No pose is computed here: goals and hints are taken and dropped.
        public void SolveIK() { }
        public void SetGoalPosition(AvatarIKGoal index, Vector3 pos) { }
        public void SetGoalRotation(AvatarIKGoal index, Quaternion rot) { }
        public void SetGoalWeightPosition(AvatarIKGoal index, float value) { }
        public void SetGoalWeightRotation(AvatarIKGoal index, float value) { }
        public void SetHintPosition(AvatarIKHint index, Vector3 pos) { }
        public void SetHintWeightPosition(AvatarIKHint index, float value) { }
    }

    public struct TransformStreamHandle
    {
        internal Transform m_Transform;

        public bool IsValid(AnimationStream stream) => m_Transform != null;
        public Vector3 GetPosition(AnimationStream stream) => m_Transform.position;
        public Quaternion GetRotation(AnimationStream stream) => m_Transform.rotation;
        public void SetRotation(AnimationStream stream, Quaternion rotation) => m_Transform.rotation = rotation;
        public Vector3 GetLocalPosition(AnimationStream stream) => m_Transform.localPosition;
        public void SetLocalPosition(AnimationStream stream, Vector3 position) => m_Transform.localPosition = position;
        public Quaternion GetLocalRotation(AnimationStream stream) => m_Transform.localRotation;
        public void SetLocalRotation(AnimationStream stream, Quaternion rotation) => m_Transform.localRotation = rotation;
    }

    public struct TransformSceneHandle
    {
        internal Transform m_Transform;

        public bool IsValid(AnimationStream stream) => m_Transform != null;
        public Vector3 GetPosition(AnimationStream stream) => m_Transform.position;
        public Quaternion GetRotation(AnimationStream stream) => m_Transform.rotation;
    }

    // A float property of the animated object, kept by the animator it was bound on.
    public struct PropertyStreamHandle
    {
        internal Dictionary<string, float> m_Values;
        internal string m_Name;

        public float GetFloat(AnimationStream stream) => m_Values.TryGetValue(m_Name, out var value) ? value : 0f;
        public void SetFloat(AnimationStream stream, float value) => m_Values[m_Name] = value;
    }

    public static class AnimatorJobExtensions
    {
        public static TransformStreamHandle BindStreamTransform(this Animator animator, Transform transform) => new TransformStreamHandle { m_Transform = transform };
        public static TransformSceneHandle BindSceneTransform(this Animator animator, Transform transform) => new TransformSceneHandle { m_Transform = transform };

        /// <summary>
        /// The transform argument is ignored and the key is the type's full name, then a slash,
        /// then the property: typeof(Animator) and "speed" give "UnityEngine.Animator/speed". So
        /// the same property bound on two transforms under one animator shares one value here,
        /// whereas Unity binds each transform's property on its own.
        /// </summary>
        public static PropertyStreamHandle BindStreamProperty(this Animator animator, Transform transform, Type type, string property) =>
            new PropertyStreamHandle { m_Values = animator.m_StreamProperties, m_Name = type.FullName + "/" + property };

        public static PropertyStreamHandle BindCustomStreamProperty(this Animator animator, string property, CustomStreamPropertyType type) =>
            new PropertyStreamHandle { m_Values = animator.m_StreamProperties, m_Name = property };
    }

    public struct AnimationClipPlayable : IPlayable
    {
        readonly PlayableHandle m_Handle;
        AnimationClipPlayable(PlayableHandle handle) { m_Handle = handle; }

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            var node = new PlayableNode(graph.m_Data, 0) { Behaviour = clip, Duration = clip != null ? clip.length : 0 };
            return new AnimationClipPlayable(new PlayableHandle(node));
        }

        public PlayableHandle GetHandle() => m_Handle;
        public static implicit operator Playable(AnimationClipPlayable playable) => new Playable(playable.m_Handle);
    }

    public struct AnimationMixerPlayable : IPlayable
    {
        readonly PlayableHandle m_Handle;
        AnimationMixerPlayable(PlayableHandle handle) { m_Handle = handle; }

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount) =>
            new AnimationMixerPlayable(new PlayableHandle(new PlayableNode(graph.m_Data, inputCount)));

        public PlayableHandle GetHandle() => m_Handle;
        public static implicit operator Playable(AnimationMixerPlayable playable) => new Playable(playable.m_Handle);
    }

    public struct AnimationScriptPlayable : IPlayable
    {
        readonly PlayableHandle m_Handle;
        AnimationScriptPlayable(PlayableHandle handle) { m_Handle = handle; }

        public static AnimationScriptPlayable Create<T>(PlayableGraph graph, T jobData, int inputCount = 0) where T : struct, IAnimationJob =>
            new AnimationScriptPlayable(new PlayableHandle(new PlayableNode(graph.m_Data, inputCount) { Behaviour = jobData }));

        public PlayableHandle GetHandle() => m_Handle;
        public void SetJobData<T>(T jobData) where T : struct, IAnimationJob => m_Handle.m_Node.Behaviour = jobData;
        /// <summary>
        /// Ignored here, whereas Unity uses it to choose whether the playable's inputs are
        /// evaluated automatically.
        /// </summary>
        public void SetProcessInputs(bool value) { }
        public static implicit operator Playable(AnimationScriptPlayable playable) => new Playable(playable.m_Handle);
    }

    // The playable of an animator's controller: no state machine runs here, so the one handed to state callbacks plays on nothing.
    public struct AnimatorControllerPlayable : IPlayable
    {
        public PlayableHandle GetHandle() => default;
        public void ResetTrigger(int id) { }
        public void CrossFadeInFixedTime(int stateNameHash, float fixedTransitionDuration, int layer, float fixedTimeOffset) { }
    }

    public struct AnimationPlayableOutput : IPlayableOutput
    {
        readonly PlayableOutputHandle m_Handle;
        AnimationPlayableOutput(PlayableOutputHandle handle) { m_Handle = handle; }

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target) =>
            new AnimationPlayableOutput(new PlayableOutputHandle(PlayableOutput.Create(graph, name, target)));

        public PlayableOutputHandle GetHandle() => m_Handle;
        public static implicit operator PlayableOutput(AnimationPlayableOutput output) => new PlayableOutput(output.m_Handle);
    }

    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    public interface IConstraint
    {
        int sourceCount { get; }
        void SetSource(int index, ConstraintSource source);
    }

    public sealed class ParentConstraint : Behaviour, IConstraint
    {
        /// <summary>
        /// This stub has no way to add a source, so sourceCount stays 0, GetSource and SetSource
        /// throw ArgumentOutOfRangeException for any index, and both offsets always read as zero.
        /// </summary>
        readonly List<ConstraintSource> m_Sources = new List<ConstraintSource>();
        readonly List<Vector3> m_TranslationOffsets = new List<Vector3>(), m_RotationOffsets = new List<Vector3>();

        public int sourceCount => m_Sources.Count;
        public ConstraintSource GetSource(int index) => m_Sources[index];
        public void SetSource(int index, ConstraintSource source) => m_Sources[index] = source;
        public Vector3 GetTranslationOffset(int index) => index < m_TranslationOffsets.Count ? m_TranslationOffsets[index] : Vector3.zero;
        public Vector3 GetRotationOffset(int index) => index < m_RotationOffsets.Count ? m_RotationOffsets[index] : Vector3.zero;
    }

    public sealed class RotationConstraint : Behaviour, IConstraint
    {
        readonly List<ConstraintSource> m_Sources = new List<ConstraintSource>();

        public Vector3 rotationOffset { get; set; }
        public int sourceCount => m_Sources.Count;
        public ConstraintSource GetSource(int index) => m_Sources[index];
        public void SetSource(int index, ConstraintSource source) => m_Sources[index] = source;
    }
}

// UnityEngine.Experimental.Animations: imported by RagdollBlender, which takes nothing from it; an internal marker holds it.
namespace UnityEngine.Experimental.Animations { internal static class NamespaceMarker { } }
