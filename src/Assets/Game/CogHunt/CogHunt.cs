using System;
using UnityEngine;

/// <summary>The cog hunt: started by a full threat level or forced, it lasts Duration seconds and is followed by a cooldown.</summary>
public class CogHunt : MonoBehaviour
{
	[SerializeField, Tooltip("Hunt duration in seconds")]
	private float m_duration = 300f;

	[SerializeField, Tooltip("Seconds after the hunt before another one can start")]
	private float m_cooldownDuration = 120f;

	private bool m_isActive;
	private GameTime m_startTime = GameTime.MinValue;

	public static CogHunt Instance { get; private set; }

	public static bool IsActive => Instance != null && Instance.m_isActive;

	/// <summary>Raised when a hunt starts (true) or ends (false).</summary>
	public static event Action<CogHunt, bool> StateChanged;

	public float Duration => m_duration;
	public float CooldownDuration => m_cooldownDuration;

	/// <summary>Seconds since the hunt started (an expired hunt counts as having run its whole duration).</summary>
	public float ElapsedTime => GameTime.Now - m_startTime;

	public float Progress => m_duration > 0f ? Mathf.Clamp01(ElapsedTime / m_duration) : 1f;

	public bool IsOnCooldown => !m_isActive && ElapsedTime < m_duration + m_cooldownDuration;

	private static bool IsForced => CogHuntForcedActivation.Instance != null && CogHuntForcedActivation.Instance.IsForced;

	private void OnEnable()
	{
		Instance = this;
	}

	private void OnDisable()
	{
		if (Instance == this)
			Instance = null;
	}

	private void Update()
	{
		if (IsForced)
		{
			if (!m_isActive)
				Begin();
		}
		else if (m_isActive && ElapsedTime >= m_duration)
		{
			SetActive(false);
		}
	}

	/// <summary>Starts a hunt unless one runs or the cooldown of the last one does.</summary>
	public bool TryStart()
	{
		if (m_isActive || IsOnCooldown)
			return false;
		Begin();
		return true;
	}

	/// <summary>Ends the hunt now (it is lost); the cooldown starts.</summary>
	public void Expire()
	{
		if (!m_isActive)
			return;
		m_startTime = GameTime.Now - m_duration;
		SetActive(false);
	}

	private void Begin()
	{
		m_startTime = GameTime.Now;
		SetActive(true);
	}

	private void SetActive(bool isActive)
	{
		m_isActive = isActive;
		StateChanged?.Invoke(this, isActive);
	}
}
