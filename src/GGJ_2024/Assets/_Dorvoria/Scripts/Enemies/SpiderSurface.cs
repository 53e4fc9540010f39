using System;
using Rock.UI;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;
using UnityEngine.Serialization;

public class SpiderSurface : NetworkBehaviour, IPersistentBehaviour<DataSpiderSurface>, IAnimatorProvider
{
	[System.Serializable]
	public struct State
	{
		[AnimatorState] public AnimatorString StateName;
		public float StateLength;
		[UnityEngine.Tooltip("List of audio clips from which one will be chosen to play during this state transition")]
		public AudioList AudioList;
	}
	
	[SerializeField, NotNull] private NavMeshAgent m_agent = default; 
    [SerializeField, NotNull] private Animator m_animator = default;
	[SerializeField, ObjectList("Enable", "Disable", "Objects enabled when spider is above ground", "Objects disabled when spider is above ground")]
	private ObjectList m_objects = ObjectList.Empty;
	[SerializeField, NotNull] AudioOneShotPlayer m_audioOneShotPlayer = default;
    
    [SerializeField, UnityEngine.Tooltip("Different states for going above ground")]
	private State[] m_surfacingStates = EmptyArray<State>.Value;
	[SerializeField, UnityEngine.Tooltip("Different states for going undregroud")]
	private State[] m_undergroundStates = EmptyArray<State>.Value;
	
	[SerializeField, UnityEngine.Tooltip("Periscope state for going above ground")]
	private State m_periscopeSurfacing = default;
	[SerializeField, UnityEngine.Tooltip("Periscope state for going below ground")]
	private State m_periscopeSubmerging = default;

	[SerializeField, AnimatorLayer, UnityEngine.Tooltip("The animation layer on which the spider animations are")] private string m_animationLayer = default;
	[SerializeField, AnimatorLayer, UnityEngine.Tooltip("The animation layer on which the periscope animations are")] private string m_spiderAnimationLayer = default;
	
	private int m_animatorLayerIndex;
	private int m_animatorPeriscopeLayerIndex = 2;
	
	private SpiderAnimationType m_animationType;

	private bool m_isOnSurface;
	private bool m_surfacingInProgress;
	private bool m_periscopeAnimationInProgress;

	public bool OnSurface => m_isOnSurface;
	public bool SurfacingInProgress => m_surfacingInProgress;
	public SpiderAnimationType AnimationType => m_animationType;
	public Animator Animator => m_animator;

	#region Unity functions
	
	private void Awake()
	{
		m_animatorLayerIndex = m_animator.GetLayerIndex(m_animationLayer);
		m_animatorPeriscopeLayerIndex = m_animator.GetLayerIndex(m_spiderAnimationLayer);
		
		m_objects.Enable(m_isOnSurface);
		m_agent.autoBraking = m_isOnSurface;
		m_animator.SetBool(AnimatorHash.Surface, m_isOnSurface);
		m_animator.SetBool(AnimatorHash.PeriscopeSurface, !m_isOnSurface);
	}
	
	#endregion

	#region Network functions
	
	public override bool OnSerialize(NetworkWriter writer, bool initialState)
	{
		var smallBitFieldBuffer = new SmallBitFieldBuffer();
		smallBitFieldBuffer.Write(m_isOnSurface);
		smallBitFieldBuffer.Write(m_surfacingInProgress);
		smallBitFieldBuffer.Write(m_periscopeAnimationInProgress);
		smallBitFieldBuffer.Write((int) m_animationType, 4);
		writer.WriteBitField(smallBitFieldBuffer);

		if (initialState)
		{
			writer.WriteUNorm16(m_animator.GetCurrentAnimatorStateInfo(m_periscopeAnimationInProgress ? m_animatorPeriscopeLayerIndex : m_animatorLayerIndex).normalizedTime);
		}
		return true;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		var data = reader.ReadBitField(1);
		var isOnSurface = data.Read();
		var surfacingInProgress = data.Read();
		var periscopeAnimationInProgress = data.Read();
		var animationType = (SpiderAnimationType) data.Read(4);
		float normalizedTime = initialState ? reader.ReadUNorm16() : -1;

		if (initialState)
		{
			SetState(isOnSurface, animationType, normalizedTime, surfacingInProgress, periscopeAnimationInProgress);
		}
		else if (isOnSurface != m_isOnSurface)
		{
			SetState(isOnSurface, animationType);
		}
	}
	
	#endregion

	public void TransitionToState(bool goingToSurface, SpiderAnimationType animationType)
	{
		if (goingToSurface == m_isOnSurface) return;

		SetState(goingToSurface, animationType);
	}
	
	private void SetState(bool isOnSurface, SpiderAnimationType animationType)
	{
		m_isOnSurface = isOnSurface;
		m_animationType = animationType;
		m_agent.autoBraking = isOnSurface;
		m_surfacingInProgress = true;
		SetDirtyBit(UInt32.MaxValue);
		gameObject.Raise(new SpiderSurfaceStateChangeEvent());

		if (isOnSurface)
			UpdatePeriscopeAnimation();
		else
			UpdateSpiderAnimation();
	}

	private void SetState(bool isOnSurface, SpiderAnimationType animationType, float normalizedTime, bool surfacingInProgress, bool periscopeAnimationRunning = false)
	{
		m_isOnSurface = isOnSurface;
		m_animationType = animationType;
		m_periscopeAnimationInProgress = periscopeAnimationRunning;
		m_surfacingInProgress = surfacingInProgress;
		
		m_agent.autoBraking = isOnSurface;
		SetDirtyBit(UInt32.MaxValue);
		gameObject.Raise(new SpiderSurfaceStateChangeEvent());

		if (surfacingInProgress)
		{
			if (periscopeAnimationRunning)
				UpdatePeriscopeAnimation(normalizedTime);
			else
				UpdateSpiderAnimation(normalizedTime);
		} else if (isOnSurface)
		{
			// spider has finished surfacing, so we play the spider animation
			UpdateSpiderAnimation(1f);
		}
		else
		{
			UpdatePeriscopeAnimation(1f);
		}
	}
	
	private void UpdateSpiderAnimation(float normalizedTime = -1)
	{
		m_objects.Enable(true);
		var animationType = Mathf.Clamp((int) m_animationType, 0,
			m_isOnSurface
				? m_surfacingStates.Length - 1
				: m_undergroundStates.Length - 1);
		
		m_animator.SetBool(AnimatorHash.Surface, m_isOnSurface);
		m_animator.SetInteger(AnimatorHash.SurfacingType, animationType);
		var state = m_isOnSurface
			? m_surfacingStates.At(animationType)
			: m_undergroundStates.At(animationType);
		
		UpdateAnimation(state, normalizedTime, m_animatorLayerIndex);
	}

	private void UpdatePeriscopeAnimation(float normalizedTime = -1)
	{
		m_periscopeAnimationInProgress = true;
		m_objects.Enable(false);
		m_animator.SetBool(AnimatorHash.PeriscopeSurface, !m_isOnSurface);
		var state = !m_isOnSurface
			? m_periscopeSurfacing
			: m_periscopeSubmerging;
		UpdateAnimation(state, normalizedTime, m_animatorPeriscopeLayerIndex);
	}

	private void UpdateAnimation(State state, float normalizedTime, int layerIndex)
	{
		if (normalizedTime < 0)
		{
			if (m_surfacingInProgress)
			{
				this.OnUpdate(state.StateLength, _ => OnAnimationFinished());
				// Animation length doesn't always corresponds to the actual length in ticks
				// Also, animation root transform is not always at starting point
				// So we need to show starting effects on null time
				m_audioOneShotPlayer.PlayRandom(state.AudioList);
			}
		}
		else
		{
			var animationNormalizedTime = normalizedTime >= 1 ? 0.999999f : normalizedTime; 
			if (m_surfacingInProgress)
			{
				m_animator.Play(state.StateName.Value, layerIndex, normalizedTime);
				var length = state.StateLength;
				this.OnUpdate(length - length * normalizedTime, _ => OnAnimationFinished());
			}
			else
			{
				m_animator.Play(state.StateName.Value, layerIndex, animationNormalizedTime);
			}
		}
	}
	

	private void OnAnimationFinished()
	{
		// this will only be called in case of surfacing
		if (m_periscopeAnimationInProgress && m_isOnSurface)
		{
			m_periscopeAnimationInProgress = false;
			UpdateSpiderAnimation();
		} else if (!m_periscopeAnimationInProgress && !m_isOnSurface)
		{
			UpdatePeriscopeAnimation();
		}
		else
		{
			m_periscopeAnimationInProgress = false;
			m_surfacingInProgress = false;
			gameObject.Raise(new SpiderSurfaceStateChangeEvent());
		}
	}

	#region Interface implementations
	
	void IPersistentBehaviourBase<DataSpiderSurface>.Save(DataSpiderSurface data)
	{
		data.Surfaced = m_isOnSurface;
		if (m_surfacingInProgress)
		{
			data.AnimationType = m_animationType;
			data.IsPeriscopeAnimationRunning = m_periscopeAnimationInProgress;
			data.NormalizedTime = m_animator
				.GetCurrentAnimatorStateInfo(m_periscopeAnimationInProgress
					? m_animatorPeriscopeLayerIndex
					: m_animatorLayerIndex).normalizedTime;
		}
	}

	void IPersistentBehaviour<DataSpiderSurface>.Load(DataSpiderSurface data)
	{
		SetState(data.Surfaced, data.AnimationType, data.NormalizedTime, data.NormalizedTime >= 0, data.IsPeriscopeAnimationRunning);
	}
	
	#endregion
}

#region Data classes
#if false // a copy of DataSpiderSurface (src/Assets/Scripts/Assembly-CSharp/DataSpiderSurface.cs, the fuller one: NormalizedTime defaults to -1)
public class DataSpiderSurface : DataComponent 
{
	public bool Surfaced;
	public float NormalizedTime;
	public bool IsPeriscopeAnimationRunning;
	public SpiderAnimationType AnimationType;
}
#endif
#endregion
