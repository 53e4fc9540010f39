/*
 * Island state asset whose duration divides its seconds by the eruption frequency setting unless
 * the time is fixed. For example, 30 seconds at frequency 2 lasts 15.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Island/Island State", order = 0)]
public class IslandState : Definition
{
	[SerializeField, FormerlySerializedAs("LengthSeconds")]
	private float m_lengthSeconds = 30.0f;
	[SerializeField, Tooltip("Time is fixed and not scaled with game settings")]
	private bool m_fixedTime = false;

	public float LengthSeconds => m_lengthSeconds * (m_fixedTime ? 1 : 1.0f / GameSettings.Current.EruptionFrequency);
}
