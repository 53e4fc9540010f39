// Stand-in for UnityEngine's Animator and its controller types: parameters, layer weights, IK goals and the current state of each
// layer are stored and read back; no state machine runs and no pose is computed.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Animations;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public enum AnimatorUpdateMode { UnscaledTime = 2 }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullCompletely = 2 }

    public enum HumanBodyBones { Hips = 0, Head = 10, UpperChest = 54, LastBone = 55 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public int nameHash => Animator.StringToHash(name);
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        internal float m_NormalizedTime;

        public float normalizedTime => m_NormalizedTime;
        public float length => 0f; // no clip is bound to a state here
        public float speedMultiplier => 1f;
        public int shortNameHash => m_Hash;
    }

    public struct HumanBone
    {
        public string boneName, humanName;
    }

    public struct HumanDescription
    {
        public HumanBone[] human;
    }

    public class Avatar : Object
    {
        public bool isHuman { get; internal set; }
        public HumanDescription humanDescription { get; internal set; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal readonly List<string> m_Layers = new List<string>();
        internal readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        internal readonly List<AnimationClip> m_Clips = new List<AnimationClip>();

        public AnimationClip[] animationClips => m_Clips.ToArray();
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<AnimationClip, AnimationClip> m_Overrides = new Dictionary<AnimationClip, AnimationClip>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
            if (controller == null) return;
            m_Layers.AddRange(controller.m_Layers);
            m_Parameters.AddRange(controller.m_Parameters);
            m_Clips.AddRange(controller.m_Clips);
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (var pair in overrides) m_Overrides[pair.Key] = pair.Value;
        }
    }

    public class Animator : Behaviour
    {
        // Runtime state, not copied by Instantiate.
        [NonSerialized] readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        [NonSerialized] readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        [NonSerialized] readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();
        [NonSerialized] internal readonly Dictionary<string, float> m_StreamProperties = new Dictionary<string, float>();
        [NonSerialized] Vector3 m_LookAtPosition;
        [NonSerialized] float m_LookAtWeight;
        // IK goals (0-3) and hints (4-7): position, rotation and their weights, as set for the next IK pass.
        [NonSerialized] readonly (Vector3 position, Quaternion rotation, float positionWeight, float rotationWeight)[] m_IK = new (Vector3, Quaternion, float, float)[8];

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public float speed { get; set; } = 1f;

        public int layerCount => runtimeAnimatorController != null ? runtimeAnimatorController.m_Layers.Count : 0;
        public AnimatorControllerParameter[] parameters => runtimeAnimatorController != null ? runtimeAnimatorController.m_Parameters.ToArray() : new AnimatorControllerParameter[0];

        // CRC-32 of the UTF-8 name, as Unity hashes parameter, state and layer names.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        public float GetFloat(int id) => m_Floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetFloat(int id, float value) => m_Floats[id] = value;

        public int GetInteger(int id) => m_Ints.TryGetValue(id, out var v) ? v : 0;
        public void SetInteger(int id, int value) => m_Ints[id] = value;

        public bool GetBool(int id) => m_Bools.TryGetValue(id, out var v) && v;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => m_Bools[id] = value;

        // A trigger is a bool that stays set until it is reset (no state machine consumes it here).
        public void SetTrigger(string name) => SetBool(name, true);
        public void SetTrigger(int id) => SetBool(id, true);
        public void ResetTrigger(int id) => SetBool(id, false);

        public int GetLayerIndex(string layerName) => runtimeAnimatorController != null ? runtimeAnimatorController.m_Layers.IndexOf(layerName) : -1;
        public void SetLayerWeight(int layerIndex, float weight) => m_LayerWeights[layerIndex] = weight;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_States.TryGetValue(layerIndex, out var s) ? s : default;

        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            // Play with a negative layer lands on layer 0 in this stub, whereas Unity with layer
            // -1 plays the first state of that name on any layer.
            int index = Math.Max(layer, 0);
            m_States[index] = new AnimatorStateInfo { m_Hash = stateNameHash, m_NormalizedTime = normalizedTime };
        }

        /// <summary>
        /// Always gives null in this stub, unlike Unity, which gives the bone's Transform when the
        /// avatar is humanoid.
        /// </summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;

        public void SetLookAtPosition(Vector3 lookAtPosition) => m_LookAtPosition = lookAtPosition;
        /// <summary>
        /// Only the overall weight is kept in this stub; the body, head, eyes and clamp weights
        /// that Unity applies to look-at IK are ignored.
        /// </summary>
        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f) => m_LookAtWeight = weight;

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => m_IK[(int)goal].position = goalPosition;
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => m_IK[(int)goal].rotation = goalRotation;
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => m_IK[(int)goal].positionWeight = value;
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => m_IK[(int)goal].rotationWeight = value;
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) => m_IK[4 + (int)hint].position = hintPosition;
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) => m_IK[4 + (int)hint].positionWeight = value;

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Update advances the state machine and
        /// pose by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
        public void Rebind() => m_States.Clear();
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which writes the default values of animated
        /// properties back.
        /// </summary>
        public void WriteDefaultValues() { }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash, AnimatorControllerPlayable controller) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash, AnimatorControllerPlayable controller) { }
    }
}

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; internal set; }
        public float frameRate { get; set; } = 60f;

        // No pose is computed here.
        public void SampleAnimation(GameObject go, float time) { }
    }
}
