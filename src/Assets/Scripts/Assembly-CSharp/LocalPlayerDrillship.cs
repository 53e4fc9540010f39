/*
 * Each frame, sets the activation state to whether the crew belongs to the player team.
 */
using UnityEngine;

public class LocalPlayerDrillship : ActivationBehaviour
{
	[SerializeField]
	private TrainCrew m_crew;

	private void Awake()
	{
		if (m_crew == null)
		{
			m_crew = GetComponentInParent<TrainCrew>();
		}
	}

	private void Update()
	{
		UpdateState((TeamId)m_crew.Team == TeamId.Player);
	}
}
