/*
 * Drives the knockdown and get-up cycle of a networked character. On the server StartStagger
 * activates the ragdoll, tells clients to do the same and schedules OnStaggerFinished, which asks
 * the subclass's Calculate for a standing position and snaps it to the NavMesh, retrying at
 * intervals and setting health to zero after the last failed attempt. A successful check enables
 * this component; OnEnable moves the agent, builds a playable graph that blends the stored pose
 * into the get-up clip in place of the animator controller, and schedules its own disable when the
 * clip ends. OnDisable tears the graph down and, if the character lives, restores the controller
 * and brain.
 */
using System;
using System.Linq;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations;
using UnityEngine.Events;
using UnityEngine.Experimental.Animations;
using UnityEngine.Networking;
using UnityEngine.Playables;
using UnityEngine.Serialization;

/// <summary>
/// Base generic ragdoll blender logic. 
/// For specific implementations see RagdollBlenderGeneric and RagdollBlenderHumanoid
/// </summary>
public abstract class RagdollBlenderBase : NetworkBehaviour
{
    protected struct Data
    {
        public AnimationClip Clip;
        public Vector3 AgentPosition;
        public Quaternion AgentRotation;
        public Transform RootBone;
    }

    [SerializeField, Tooltip("Event that is called when the getting up animation finished")]
    private UnityEvent m_onGettingUpFinished;
    
    [NotNull, SerializeField]
    private Ragdoll m_ragdoll;

    [NotNull, SerializeField]
    private Brain m_brain;
    
    [NotNull, SerializeField]
    private Health m_health;

    [NotNull, SerializeField]
    private Animator m_animator;
    
    [NotNull, SerializeField]
    private NavMeshAgent m_agent;

    [NotNull, SerializeField]
    private Transform[] m_transforms = EmptyArray<Transform>.Value;

    [SerializeField]
    private float m_blendDuration = 0.3f;

    [SerializeField]
    private float m_getUpSpeed = 1f;

    [SerializeField]
    private float m_maxNavMeshDistance = 2f;

    [SerializeField, Tooltip("Maximum number of get up attempts")]
    private int m_maxGetUpAttempts = 5;

    [SerializeField, Tooltip("Interval of get up attempts")]
    private float m_getUpAttemptInterval = 0.5f;

    public Ragdoll Ragdoll => m_ragdoll;

    public Animator Animator => m_animator;

    public NavMeshAgent Agent => m_agent;

    public Brain Brain => m_brain;
    
    protected abstract void Calculate(out Data data);

    protected virtual void OnEnable()
    {
        // Reposition has to run before the pose reset below because Calculate reads the ragdoll's
        // root bone to choose the clip and the agent placement.
        var clip = Reposition();
        m_job = new AnimationPoseBlendJob(m_transforms, m_blendDuration);
        for (int i = 0; i < m_transforms.Length; i++)
        {
            // m_safePose is allocated in ActivateRagdoll, so this component must not be enabled
            // before the ragdoll has been activated once; the transforms are set back to the local
            // pose captured at activation.
            m_safePose[i].AssignToLocal(m_transforms[i]);
        }
        m_job.Bind(m_animator, m_transforms);

        m_graph = PlayableGraph.Create("PoseBlendMixer");
        m_graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);

        m_clipPlayable = AnimationClipPlayable.Create(m_graph, clip);
        m_clipPlayable.SetSpeed(m_getUpSpeed);

        m_poseBlend = AnimationScriptPlayable.Create(m_graph, m_job);
        // With input processing off, the clip playable is not evaluated automatically and is left
        // to the blend job.
        m_poseBlend.SetProcessInputs(false);
        m_poseBlend.AddInput(m_clipPlayable, 0, 1);
        var output = AnimationPlayableOutput.Create(m_graph, "PoseBlendMixerOutput", m_animator);
        output.SetSourcePlayable(m_poseBlend);

        m_controller = m_animator.runtimeAnimatorController;
        // The controller is stashed and cleared so the graph alone drives the animator during the
        // get-up.
        m_animator.runtimeAnimatorController = null;
        m_animator.enabled = true;

        m_graph.Play();
        m_graph.Evaluate();

        m_ragdoll.enabled = false;
        m_ragdollActivated = false;
        m_brain.enabled = false;
        // The component disables itself after the clip's playback time: a 2 s clip at get-up speed
        // 1.25 lasts 1.6 s.
        this.OnUpdate(clip.length / m_getUpSpeed, s => s.enabled = false, s => ref s.m_scheduleVersion);
    }

    protected virtual void OnDisable()
    {
        m_scheduleVersion++;

        m_graph.Destroy();
        m_job.Dispose();

        // A character that died during the get-up keeps its controller cleared and its brain off.
        if (!m_health.IsDead)
		{
            m_animator.runtimeAnimatorController = m_controller;
            m_controller = null;
            m_animator.enabled = true;
            m_brain.enabled = NetworkServer.active;
            m_onGettingUpFinished.Invoke();
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Only the initial snapshot carries state, so a client joining mid-knockdown activates its
        // ragdoll in OnDeserialize; returning false reports no change.
        if (initialState)
        {
            writer.WriteBool(m_ragdollActivated);
            return true;
        }
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState && reader.ReadBool())
        {
            ActivateRagdoll();
        }
    }

    [Button]
    public void StartStagger()
	{
        // Integer Random.Range excludes its upper bound, so the duration is 3, 4 or 5 seconds.
        StartStagger(UnityEngine.Random.Range(3, 6));
    }

    public void StartStagger(float staggerDuration)
    {
        // Only the server starts a stagger, and not while getting up or already ragdolled.
        if (!NetworkServer.active || isActiveAndEnabled || m_ragdoll.isActiveAndEnabled)
        {
            return;
        }

        ActivateRagdoll();
        
        if (isServer)
        {
            m_rpcActivateRagdoll.CallRpc(this);
        }

        m_getUpAttempts = 0;
        this.OnUpdate(staggerDuration, s => s.OnStaggerFinished(), s => ref s.m_scheduleVersion);
    }

    protected virtual void ActivateRagdoll()
    {
        if (m_safePose == null)
        {
            m_safePose = new QTransform[m_transforms.Length];
        }

        for (int i = 0; i < m_transforms.Length; i++)
        {
            m_safePose[i] = QTransform.Local(m_transforms[i]);
        }

        m_brain.enabled = false;
        m_ragdoll.enabled = true;
        m_ragdollActivated = true;
    }

    private void OnStaggerFinished()
    {
        if (m_health.IsDead)
        {
            return;
        }

        // Integer division halves the attempt limit: with 5 attempts, counts 0 and 1 search within
        // half of m_maxNavMeshDistance (1 with the default 2) and counts 2 to 4 use the full
        // distance.
        float maxDistance = m_getUpAttempts < m_maxGetUpAttempts / 2 ? m_maxNavMeshDistance / 2 : m_maxNavMeshDistance;
        if (CanGetUp(maxDistance))
        {
            m_rpcGetUp.CallRpc(this);
            enabled = true;
        }
        else if (++m_getUpAttempts < m_maxGetUpAttempts)
        {
			this.OnUpdate(m_getUpAttemptInterval, s => s.OnStaggerFinished(), s => ref s.m_scheduleVersion);
		}
		else
		{
            // With the default limit, five failed checks in a row end here and the character is
            // killed instead.
            m_health.Level = 0;
        }
    }
    
    private bool CanGetUp(float navMeshMaxDistance)
    {
        return CalculateReposition(navMeshMaxDistance, out _);
    }

    private bool CalculateReposition(float navMeshMaxDistance, out Data data)
    {
        Calculate(out data);
        if (NavMesh.SamplePosition(data.AgentPosition, out var hit, navMeshMaxDistance, m_agent.GetFilter()))
        {
            data.AgentPosition = hit.position;
            return true;
        }
        return false;
    }

    private AnimationClip Reposition()
    {
        // When sampling fails the agent is still placed, at the unsnapped position from Calculate.
        CalculateReposition(m_maxNavMeshDistance, out var data);
        // The root bone is captured before the agent moves and reassigned afterwards, so the bone
        // keeps the pose it had before the move.
        QTransform rootBone = (QTransform)data.RootBone;
        m_agent.transform.SetPositionAndRotation(data.AgentPosition, data.AgentRotation);
        rootBone.AssignTo(data.RootBone);
        return data.Clip;
    }

    protected virtual void OnDrawGizmos()
    {
        // Green means a standing position was found on the NavMesh within the full distance; the
        // line runs from the agent to that position.
        Gizmos.color = CalculateReposition(m_maxNavMeshDistance, out Data data) ? Color.green : Color.red;
        Gizmos.DrawLine(m_agent.transform.position, data.AgentPosition);
        Gizmos.DrawWireSphere(data.AgentPosition, 0.1f);
    }
    
    private RpcCall<RagdollBlenderBase> m_rpcActivateRagdoll = new RpcCall<RagdollBlenderBase>((comp, value) => comp.ActivateRagdoll(), true, 0, 0);
    private RpcCall<RagdollBlenderBase> m_rpcGetUp = new RpcCall<RagdollBlenderBase>((comp, value) => comp.enabled = true, true, 0, 0);

    [Button]
    private void LoadBones()
    {
        // The blended transforms are the skinned mesh bones plus every ragdoll element transform,
        // each listed once.
        m_transforms = m_ragdoll.SkinnedMesh.bones.Union(this.Ragdoll.Elements.Select(s => s.transform)).Distinct().ToArray();
    }

    private AnimationPoseBlendJob m_job;
    private PlayableGraph m_graph;
    private AnimationScriptPlayable m_poseBlend;
    private AnimationClipPlayable m_clipPlayable;
    private RuntimeAnimatorController m_controller;
    private QTransform[] m_safePose;
    private int m_getUpAttempts;
    private long m_scheduleVersion;
    private bool m_ragdollActivated;
}

public class RagdollBlenderHumanoid : RagdollBlenderBase
{
    [NotNull, SerializeField]
    private Tools m_tools;

    [NotNull, SerializeField]
    private AnimationClip m_getUpBack;

    [NotNull, SerializeField]
    private AnimationClip m_getUpFront;

    [SerializeField, FormerlySerializedAs("m_getUpBackHips")]
    private QTransform m_getUpBackRoot = QTransform.Identity;

    [SerializeField, FormerlySerializedAs("m_getUpFrontHips")]
    private QTransform m_getUpFrontRoot = QTransform.Identity;

    protected override void ActivateRagdoll()
    {
        m_tools.ActivateTool(null);
        base.ActivateRagdoll();
    }

    protected override void Calculate(out Data data)
    {
        Transform rootBone = Ragdoll.SkinnedMesh.rootBone;
        // When the root bone's forward axis has an upward component, the back clip and its
        // recorded hips pose are used; otherwise the front ones are.
        bool faceUp = Vector3.Dot(rootBone.forward, Vector3.up) > 0;
        QTransform source = faceUp ? m_getUpBackRoot : m_getUpFrontRoot;

        var orientation = Animator.transform.rotation * source.Orientation;

        var currentRoot = (QTransform)rootBone;
        // The current hips pose keeps its position and up axis but takes the forward direction of
        // the clip's start orientation in the animator's space.
        currentRoot.Orientation = Quaternion.LookRotation(orientation.GetForward(), rootBone.up);

        QTransform orig2AnimChar = default;
        QTransform.CalculateLocalTransform((QTransform)Animator.transform, (QTransform)Agent.transform, ref orig2AnimChar);

        QTransform anim2AnimHips = default;
        QTransform.CalculateParentTransform(currentRoot, source, ref anim2AnimHips);

        QTransform orig2AnimHips = default;
        QTransform.CalculateParentTransform(anim2AnimHips, orig2AnimChar, ref orig2AnimHips);

        // The live hips height replaces the derived one, and the agent's yaw comes from the
        // derived forward flattened onto the horizontal plane.
        orig2AnimHips.Position.y = rootBone.position.y;

        var offsetForward = Vector3.Scale(orig2AnimHips.Forward, new Vector3(1, 0, 1));

        data.RootBone = rootBone;
        data.Clip = faceUp ? m_getUpBack : m_getUpFront;
        data.AgentPosition = orig2AnimHips.Position;
        data.AgentRotation = Quaternion.LookRotation(offsetForward.normalized, Vector3.up);
    }
	
    [Button]
    protected void LoadRootBone()
    {
        // Every animator child transform is captured first and written back at the end, so
        // sampling each clip at time 0 to record its first-frame hips pose leaves the rig as it
        // was.
        var animatorTransforms = Animator.GetComponentsInChildren<Transform>(true).Select(s => (new QTransform(s), s)).ToArray();
		var hipsBone = Ragdoll.SkinnedMesh.rootBone;
        
        m_getUpBack.SampleAnimation(Animator.transform.gameObject, 0);
        m_getUpBackRoot = new QTransform(hipsBone.localPosition, hipsBone.localRotation);

        m_getUpFront.SampleAnimation(Animator.transform.gameObject, 0);
        m_getUpFrontRoot = new QTransform(hipsBone.localPosition, hipsBone.localRotation);
        
        foreach (var pair in animatorTransforms)
        {
            pair.Item1.AssignTo(pair.Item2);
        }
    }
}
