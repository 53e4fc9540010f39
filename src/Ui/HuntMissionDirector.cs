using UnityEngine;

public class HuntMissionDirector : MissionDirector
{
	[HelpBox(MessageType = HelpBoxMessageType.Warning)]
	public string WarningMessage
	{
		get
		{
			foreach (CogMission mission in MainMissions)
			{
				if (mission is CogHuntMission huntMission)
				{
					if (huntMission.IsEndless)
					{
						return $"Be carefull, {huntMission.name} is endless. Setting it as a main mission means that the player will never be able to end the hunt here.";
					}
				}
			}

			return null;
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// end mission if it was paused without mission
		if (CogHunt.IsActive == false)
		{
			EndAllMissions();
		}
	}

	public void EndAllMissions()
	{
		m_mainPool.EndRunningMission();
		m_mainPool.ResetMissionEndData();

		m_secondaryPool.EndRunningMission();
		m_secondaryPool.ResetMissionEndData();
	}

	protected override void ScheduleMissions()
	{
		if (m_mainPool.MissionNeverStarted)
		{
			ScheduleMissionStart(true);
		}
		// keep initial cycle of secondary missions
		else if (SecondaryMissions.Count > 0 && m_secondaryPool.MissionNeverStarted)
		{
			ScheduleMissionStart(false);
		}
		// Mark hunt as lost when main missions are wiped
		else if ((m_mainPool.MissionEnded) && ((m_secondaryPool.MissionEnded) || SecondaryMissions.Count == 0))
		{
			if (CogHunt.Instance != null)
			{
				CogHunt.Instance.Expire();
			}
		}
		// End endless mission after main missions are done
		else if (m_mainPool.MissionEnded)
		{
			if (m_secondaryPool.RunningMission is CogHuntMission huntMission && huntMission.IsEndless)
			{
				huntMission.EndMission();
			}
		}
	}
}
