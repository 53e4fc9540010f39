/*
 * Networked deployable object driven by a PackableAnimationGraph built from close, open, standby
 * and run clips. Only the server sets target states: SetTargetState validates the request, records
 * DeployState and marks the object dirty. The graph then performs the transition and raises
 * StateChanged, which also updates the functional condition. OnSerialize packs the deploy flag,
 * target state and an early-transition flag into one byte, which clients apply to their own graph.
 * Persistence saves only the deploy flag and, on late load, snaps the animation to Running or
 * Closed.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

[ValidateComponent(new Type[] { typeof(PackableCullDistanceBehaviour) }, ShowFix = false)]
public class Packable : NetworkBehaviour, IFunctionalCondition, IRunning, IPersistentBehaviourLateLoad<DataPackable>, IPersistentBehaviourBase<DataPackable>, IPersistentBehaviour, IPersistent
{
	[SerializeField]
	[Tooltip("True when packable has separate stand-by and running mode, false when it has only running mode")]
	private bool m_hasStandbyMode = true;

	[NotNull]
	[SerializeField]
	private Animator m_animator;

	[NotNull]
	[SerializeField]
	private AnimationClip m_close;

	[NotNull]
	[SerializeField]
	private AnimationClip m_open;

	[NotNull]
	[SerializeField]
	private AnimationClip m_standby;

	[NotNull]
	[SerializeField]
	private AnimationClip m_run;

	[SerializeField]
	[Tooltip("True when packable is deployed")]
	[FormerlySerializedAs("m_surfaceDeployState")]
	private bool m_deployState;

	private FunctionalConditionValue m_condition = new FunctionalConditionValue();

	private PackableAnimationGraph m_animation = new PackableAnimationGraph();

	public event PackableStateChangedDelegate StateChanged
	{
		add
		{
			m_animation.StateChanged += value;
		}
		remove
		{
			m_animation.StateChanged -= value;
		}
	}

	public bool HasStandbyMode => m_hasStandbyMode;

	public bool DeployState
	{
		get
		{
			return m_deployState;
		}
		set
		{
			if (m_deployState != value)
			{
				m_deployState = value;
			}
			// Marks the object dirty even when the value is unchanged, so every assignment
			// triggers a sync.
			SetDirtyBit(uint.MaxValue);
		}
	}

	public Animator Animator => m_animator;

	public AnimationClip CloseClip => m_close;

	public AnimationClip OpenClip => m_open;

	public AnimationClip StandbyClip => m_standby;

	public AnimationClip RunClip => m_run;

	public bool IsClosed => CurrentState == PackableState.Closed;

	// PackableState is tested as flags here; either StandBy or Running counts as opened.
	public bool IsOpened => (CurrentState & (PackableState.StandBy | PackableState.Running)) != 0;

	public bool IsRunning => CurrentState == PackableState.Running;

	[Display]
	public PackableState CurrentState => m_animation.CurrentState;

	[Display]
	public PackableState TargetState
	{
		get
		{
			return m_animation.TargetState;
		}
		set
		{
			SetTargetState(value, instant: false);
		}
	}

	[Display]
	public float DeployProgress
	{
		// Returns 0 when closed and 1 for resting open states. During Opening it follows the state
		// progress, and during Closing it counts down; for example, progress 0.3 while closing
		// gives 0.7.
		get
		{
			if (CurrentState == PackableState.Closed)
			{
				return 0f;
			}
			if (CurrentState == PackableState.Opening)
			{
				return m_animation.StateProgress;
			}
			if (CurrentState == PackableState.Closing)
			{
				return 1f - m_animation.StateProgress;
			}
			return 1f;
		}
	}

	FunctionalCondition IFunctionalCondition.Condition => m_condition;

	bool IRunning.IsRunning
	{
		get
		{
			return IsRunning;
		}
		set
		{
			SetRunningState(value);
		}
	}

	protected virtual void Awake()
	{
		m_animation.Create(m_animator, m_close, m_open, m_standby, m_run);
		m_animation.StateChanged += delegate(bool value)
		{
			// The handler acts only when its argument is false, and then sets the functional
			// condition to whether the packable is opened.
			if (!value)
			{
				m_condition.IsFunctional = IsOpened;
			}
		};
		// Starts instantly in Running or Closed from the serialized deploy flag, so no transition
		// plays at start; this only takes effect on the server.
		SetTargetState(DeployState ? PackableState.Running : PackableState.Closed, instant: true);
	}

	protected virtual void OnDestroy()
	{
		m_animation.Dispose();
	}

	public override bool OnSerialize(NetworkWriter writer, bool initialState)
	{
		SmallBitFieldBuffer buffer = default(SmallBitFieldBuffer);
		buffer.Write(m_deployState);
		// The target state is written in five bits, so its integer value must stay below 32 to
		// survive the trip; every field is then sent in a single byte.
		buffer.Write((int)m_animation.TargetState, 5);
		// True only while the graph is initialized, a transition is under way, and the normalized
		// time is below half.
		buffer.Write(m_animation.IsInitialized && m_animation.NormalizedTime < 0.5f && CurrentState != TargetState);
		writer.WriteByte((byte)buffer.BitField.Bits);
		return true;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		byte bits = reader.ReadByte();
		SmallBitFieldBuffer buffer = new SmallBitFieldBuffer(bits);
		m_deployState = buffer.Read();
		PackableState targetState = (PackableState)buffer.Read(5);
		bool earlyInTransition = buffer.Read();
		// Data arriving before the graph is valid only updates m_deployState.
		if (m_animation.Graph.IsValid())
		{
			// Snaps instantly only for the initial state, and only if the server was not early in
			// a transition; otherwise the client animates toward the target.
			m_animation.SetState(targetState, initialState && !earlyInTransition);
		}
	}

	[Button(ButtonFlags.PlayMode, null, null, 199)]
	public void ToggleOpen()
	{
		TargetState = ((TargetState != PackableState.Closed) ? PackableState.Closed : PackableState.Running);
	}

	public void SetOpen()
	{
		SetTargetState(PackableState.StandBy, instant: true);
	}

	public void SetClosed()
	{
		SetTargetState(PackableState.Closed, instant: true);
	}

	public void SetRunningState(bool isRunning)
	{
		// Has an effect only with standby mode and a non-closed target, switching between StandBy
		// and Running. It moves to Running only once the packable is already opened.
		if (HasStandbyMode && TargetState != PackableState.Closed)
		{
			if (isRunning && IsOpened && TargetState != PackableState.Running)
			{
				TargetState = PackableState.Running;
			}
			else if (!isRunning && TargetState == PackableState.Running)
			{
				TargetState = PackableState.StandBy;
			}
		}
	}

	public void SetTargetState(bool deployed)
	{
		TargetState = (deployed ? PackableState.Running : PackableState.Closed);
	}

	public void SetTargetState(PackableState newState, bool instant)
	{
		// Clients ignore requests here; they receive the target state through OnDeserialize.
		if (NetworkServer.active)
		{
			ValidateTargetState(ref newState);
			OnSetTargetState(newState, instant, updateDeployState: true);
		}
	}

	protected virtual void OnSetTargetState(PackableState newState, bool instant, bool updateDeployState)
	{
		if (updateDeployState)
		{
			DeployState = newState != PackableState.Closed;
		}
		if (m_animation.TargetState != newState)
		{
			SetDirtyBit(uint.MaxValue);
		}
		m_animation.SetState(newState, instant);
	}

	public void ValidateTargetState(ref PackableState state)
	{
		// Maps any requested state onto a resting one. Negative values, Closed or Closing become
		// Closed; Opening or StandBy become StandBy when standby mode exists. Everything else
		// becomes Running, including Opening without standby mode.
		if ((int)state < 0 || (state & (PackableState.Closed | PackableState.Closing)) != 0)
		{
			state = PackableState.Closed;
		}
		else if (m_hasStandbyMode && (state & (PackableState.Opening | PackableState.StandBy)) != 0)
		{
			state = PackableState.StandBy;
		}
		else
		{
			state = PackableState.Running;
		}
	}

	[Button(ButtonFlags.EditMode, "Opened", null, 286)]
	public void Editor_SetOpen()
	{
		// Outside play mode, the graph is created only to pose the animator and is then disposed
		// again.
		if (!m_animation.IsInitialized)
		{
			m_animation.Create(m_animator, m_close, m_open, m_standby, m_run);
			m_animation.SetState(PackableState.StandBy);
			m_animation.Dispose();
		}
		else
		{
			SetOpen();
		}
	}

	[Button(ButtonFlags.EditMode, "Closed", null, 301)]
	public void Editor_SetClosed()
	{
		if (!m_animation.IsInitialized)
		{
			m_animation.Create(m_animator, m_close, m_open, m_standby, m_run);
			m_animation.SetState(PackableState.Closed);
			m_animation.Dispose();
		}
		else
		{
			SetClosed();
		}
	}

	[Button(ButtonFlags.EditModeOrPlayMode, null, null, 316)]
	protected void Editor_PreviewClips()
	{
		AnimatorEditorUtility.PreviewClips(m_animator, m_open, m_close, m_run, m_standby);
	}

	void IPersistentBehaviourBase<DataPackable>.Save(DataPackable data)
	{
		data.IsOpen = m_deployState;
	}

	void IPersistentBehaviourLateLoad<DataPackable>.LateLoad(DataPackable data)
	{
		// If the graph is not initialized yet, only the flag is stored; Awake reads it through
		// DeployState when it runs.
		m_deployState = data.IsOpen;
		if (m_animation.IsInitialized)
		{
			SetTargetState(data.IsOpen ? PackableState.Running : PackableState.Closed, instant: true);
		}
	}
}
