/*
 * A use rule granting access only to users whose Team is not an enemy of the target's team; users
 * without a Team are refused. Notify posts the NoDroneAccess HUD notification.
 */
using UnityEngine;

public class FriendUseRule : UseRule
{
    [SerializeField, NotNull]
    private Target m_target;

    private void Awake()
    {
        m_mode = UseConditionMode.Access;
    }

    public override bool Test(GameObject user)
    {
        return user.TryGetComponent<Team>(out var team) && !TeamRelations.IsEnemyOf(team, m_target.Team);
    }

    public override void Notify()
    {
        HudNotifications.Add("NoDroneAccess");
    }
}
