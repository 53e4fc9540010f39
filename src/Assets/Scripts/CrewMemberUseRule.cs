/*
 * Access-mode use rule that passes crew members of the parent TrainCrew, or anyone when no
 * TrainCrew exists; Notify shows a HUD message.
 */
using UnityEngine;

public class CrewMemberUseRule : UseRule
{
    private TrainCrew m_crew;

    private void Awake()
    {
        m_mode = UseConditionMode.Access;
        m_crew = GetComponentInParent<TrainCrew>();
    }

    public override bool Test(GameObject user)
    {
        return m_crew == null ||
               m_crew.IsCrew(user);
    }

    public override void Notify()
    {
        HudNotifications.Add("NoDrillshipAccess");
    }
}
