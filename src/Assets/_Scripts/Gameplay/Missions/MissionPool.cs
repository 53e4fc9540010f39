/*
 * Tracks one group of missions: which one is running, when the last one ended, and a bit set of
 * missions not yet picked in the current round. TryRunIfNotRunning draws a random mission from
 * that set, refilling it with one bit per mission once it empties, and counts the start only if
 * activating the object left the mission running. OnMissionEnded clears the running mission and
 * stamps the end time that NextStartTime builds on. Save and Load move these three values through
 * Data.
 */
using System;
using Data = MissionPool.Data;

public struct MissionPool
{
    private CogMission[] m_missions;

    private BitField64 m_remainingMissions;
    private CogMission m_runningMission;
    private GameTime m_lastMissionEnd;

    public bool MissionIsRunning => m_runningMission != null;

    /// <summary>
    /// GameTime.MinValue marks that no mission of this pool has ended since initializing or
    /// ResetMissionEndData.
    /// </summary>
    public bool MissionNeverStarted => m_runningMission == null && m_lastMissionEnd.Value == GameTime.MinValue.Value;

    public bool MissionEnded => m_runningMission == null && !(m_lastMissionEnd.Value == GameTime.MinValue.Value);

    public CogMission RunningMission => m_runningMission;

    public void InitializeIfNeeded(CogMission[] missions)
    {
        // Reference comparison, so calling again with the same array keeps the running and
        // remaining state.
        if (m_missions != missions)
        {
            m_missions = missions;
            m_remainingMissions = BitField64.Empty;
            m_runningMission = null;
            m_lastMissionEnd = GameTime.MinValue;
        }
    }

    public void ResetMissionEndData()
    {
        m_lastMissionEnd = GameTime.MinValue;
    }

    public void ActivateRunningMissions()
    {
        foreach (var mission in m_missions)
            mission.gameObject.SetActive(mission.IsRunning);
    }

    public void UpdateRunningMission()
    {
        CogMission runningMission = null;
        // If several missions report running, the last one in array order is kept.
        foreach (var mission in m_missions)
        {
            if (mission.IsRunning)
            {
                runningMission = mission;
            }
        }

        m_runningMission = runningMission;
    }

    /// <summary>
    /// Picks the next mission to run (if none is running) and tries to start it
    /// </summary>
    public bool TryRunIfNotRunning()
    {
        if (m_runningMission != null)
            return true;

        if (m_remainingMissions.IsEmpty)
            m_remainingMissions = BitField64.Lowest(m_missions.Length);

        // Run mission
        var missions = new ArrayReader<CogMission>(m_missions);
        // Passed by ref so the draw can update the remaining set.
        var mission = missions.RandomItem(ref m_remainingMissions);
        mission.gameObject.SetActive(true);

        if (!mission.IsRunning)
        {
            // Did not start 
            return false;
        }

        // Succesfully ran mission
        m_runningMission = mission;
        MissionDirector.LastMissionStart = GameTime.Now;
        return true;
    }

    public void EndRunningMission()
    {
        if (m_runningMission == null)
            return;

        m_runningMission.EndMission();
        m_runningMission = null;
    }

    public bool OnMissionEnded(CogMission mission)
    {
        if (mission != m_runningMission)
            return false;

        m_runningMission = null;
        // Only the end of this pool's own running mission stamps m_lastMissionEnd; any other
        // mission returns false.
        m_lastMissionEnd = GameTime.Now;
        return true;
    }

    public GameTime NextStartTime(float delay)
    {
        return m_lastMissionEnd + delay;
    }

    public void Load(CogMission[] missions, Data data)
    {
        m_missions = missions;
        m_remainingMissions.Bits = data.RemainingMissions;
        m_lastMissionEnd = data.LastMissionEnd;
        m_runningMission = data.RunningMission.LoadReference<CogMission>();
    }

    public Data Save()
    {
        return new Data { RemainingMissions = m_remainingMissions.Bits, LastMissionEnd = m_lastMissionEnd, RunningMission = m_runningMission.SaveReference() };
    }

    [Serializable]
    public struct Data
    {
        public ulong RemainingMissions;
        public GameTime LastMissionEnd;
        public ObjectReference RunningMission;
    }
}
