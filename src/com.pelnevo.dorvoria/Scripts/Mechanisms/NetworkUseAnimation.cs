/*
 * Toggles an Animator between an enabled and a disabled pose through a ToggleAnimationGraph, and
 * keeps the desired state in sync over the network. A use request that passes the static
 * conditions calls ServerUse, which flips the state. SetAnimationState then stores the target,
 * marks it dirty and either snaps or blends the graph. OnSerialize and OnDeserialize carry the
 * target bool to clients, which run the same method. Awake must build the graph before Start
 * applies the serialized target.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

public class NetworkUseAnimation : NetworkActionBehaviour, IPersistentBehaviour<DataNetworkUseAnimation>
{
	protected static UseConditionList<NetworkUseAnimation> m_conditions;
	private static UseActionList<NetworkUseAnimation> m_actions;

	[SerializeField] [NotNull] private Animator m_animator;
	[SerializeField] [Tooltip("Animation clip for switching into enabled / opened state")] private AnimationClip m_enableClip;
	[SerializeField] [Tooltip("Animation clip for switching into disabled / closed state")] private AnimationClip m_disableClip;
	[SerializeField] [FormerlySerializedAs("m_initialState")] private bool m_targetState;
	[SerializeField] private PlayableNotifications m_notifications;

	private ToggleAnimationGraph m_animation = new ToggleAnimationGraph();

	[Validate("Animator controller should be null, animation is driven by PlayableGraph")]
	protected bool IsAnimatorValid => m_animator == null || m_animator.runtimeAnimatorController == null;

	[Validate("At least one clip has to be assigned")]
	protected bool AreClipsValid => m_enableClip != null || m_disableClip != null;

	[Validate("There is PlayableNotifications component, but Notifications are not assigned")]
	protected bool IsNotificationComponentValid => m_notifications != null || !gameObject.TryGetComponent<PlayableNotifications>(out _);

	[Display]
	public bool CurrentState => m_animation.IsEnabled;

	[Display]
	public bool TargetState => m_targetState;

	[Display]
	public bool IsAnimating => m_animation.IsPlaying;

	public override UseActionList Actions => m_actions.With(this);

	static NetworkUseAnimation()
	{
		// The conditions list is protected so subclasses can reuse it; the single "Use" action
		// runs ServerUse on the instance that Actions binds with With(this).
		var conditions = new UseConditionList<NetworkUseAnimation>();
		conditions.Add<NetworkUseAnimation, Behaviour>(UseConditions.IsComponentActive);
		conditions.Add<NetworkUseAnimation, Behaviour>(UseConditions.IsNear(8f));
		m_conditions = conditions;

		m_actions = new UseActionList<NetworkUseAnimation>
		{
			{ "Use", m_conditions, s => s.ServerUse() },
		};
	}

	private void Awake()
	{
		m_animation.Create(m_animator, m_enableClip, m_disableClip, m_notifications, "ToggleAnimationGraph");
	}

	private void OnDestroy()
	{
		m_animation.Dispose();
	}

	// Start is called before the first frame update
	private void Start()
	{
		// Snapping instead of transitioning makes a freshly spawned or loaded object show its
		// target pose at once rather than animating into it.
		m_animation.SetState(m_targetState);
	}

	public override bool OnSerialize(NetworkWriter writer, bool initialState)
	{
		// Only the target bool is sent; each client derives animation progress locally from its
		// own graph.
		writer.WriteBool(m_targetState);
		return true;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		// The initial snapshot snaps the client to the state, while later updates play the
		// transition just as the server does.
		SetAnimationState(reader.ReadBool(), initialState);
	}

	[Button(ButtonFlags.All)]
	protected void Editor_Toggle()
	{
		SetAnimationState(!m_animation.TargetState, false);
	}

	[Button(ButtonFlags.All)]
	protected void Editor_On()
	{
		SetAnimationState(true, true);
	}

	[Button(ButtonFlags.All)]
	protected void Editor_Off()
	{
		SetAnimationState(false, true);
	}

	public virtual void ServerUse()
	{
		// Flips the graph's target rather than m_targetState, so a graph heading to true gets
		// false and blends back without snapping.
		SetAnimationState(!m_animation.TargetState, false);
	}
	
	protected virtual void SetAnimationState(bool isOpen, bool snap)
	{
		// update the desired state on the server, everyone will get it over the serialized state
		if (m_targetState != isOpen)
		{
			m_targetState = isOpen;
			// Setting every dirty bit makes OnSerialize send the new target, and this happens only
			// on a real change, so repeated identical requests send nothing.
			SetDirtyBit(uint.MaxValue);
		}
		
		// The graph is driven even when the target is unchanged, so a snap request can still force
		// the pose.
		if(snap)
			m_animation.SetState(isOpen);
		else
			m_animation.TransitionTo(isOpen);
	}

	void IPersistentBehaviourBase<DataNetworkUseAnimation>.Save(DataNetworkUseAnimation data)
	{
		// Saves the graph's current enabled state as 1 or 0; Load treats any positive value as
		// true and snaps to it.
		data.AnimationState = m_animation.IsEnabled ? 1 : 0;
	}

	void IPersistentBehaviour<DataNetworkUseAnimation>.Load(DataNetworkUseAnimation data)
	{
		SetAnimationState(data.AnimationState > 0, true);
	}
}
