/*
 * Starts main missions first; a secondary mission is scheduled only while a main one runs and
 * secondaries exist.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class WorkMissionDirector : MissionDirector
{
    protected override void ScheduleMissions()
    {
        if (!m_mainPool.MissionIsRunning)
        {
            // Check main only
            ScheduleMissionStart(true);
            return;
        }

        if (SecondaryMissions.Count > 0 && !m_secondaryPool.MissionIsRunning)
        {
            // Check secondary only
            ScheduleMissionStart(false);
        }
    }
}
