using System;
using UnityEngine;

/// <summary>How alarmed the cogs are, from 0 to 1 (CogHuntUtils.IncreaseThreat raises it; HudCogThreatLevel shows it).</summary>
public class CogThreatLevel : MonoBehaviour
{
	[SerializeField, Range(0f, 1f)]
	private float m_level;

	public static CogThreatLevel Instance { get; private set; }

	public static event Action<float> LevelChanged;

	public float Level
	{
		get => m_level;
		set
		{
			value = Mathf.Clamp01(value);
			if (value == m_level)
				return;
			m_level = value;
			LevelChanged?.Invoke(value);
		}
	}

	private void OnEnable()
	{
		Instance = this;
	}

	private void OnDisable()
	{
		if (Instance == this)
			Instance = null;
	}
}
