/*
 * Deactivates its GameObject on enable unless the achievement named by m_achievementId is
 * registered and completed.
 */
using UnityEngine;

public class AchievementSwitch : MonoBehaviour
{
	[SerializeField]
	string m_achievementId = string.Empty;

	public bool IsCompleted => Achievements.Lookup.TryGetValue(m_achievementId, out var achievement) && achievement.IsCompleted;

	void OnEnable()
	{
		UpdateState();
	}

	public void UpdateState()
	{
		if(IsCompleted == false)
			gameObject.SetActive(false);
	}
}
