/// <summary>
/// Running a mission: a director enables the mission's game object to start it (or, after loading, to resume it); a
/// mission that can't start or resume turns itself off again. Ending raises <see cref="Changed"/> and disables it.
/// </summary>
public abstract partial class CogMission
{
    protected override void OnEnable()
    {
        base.OnEnable();

        if (m_isRunning)
        {
            if (!ResumeMission())
                EndMission();
        }
        else if (StartMission())
        {
            m_isRunning = true;
            m_missionChanged.Invoke(this);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public virtual void EndMission()
    {
        if (!m_isRunning)
            return;

        m_isRunning = false;
        m_missionChanged.Invoke(this);
        gameObject.SetActive(false);
    }
}
