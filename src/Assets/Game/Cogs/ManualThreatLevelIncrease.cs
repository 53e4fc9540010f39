/*
 * Lets scene events raise the cog-hunt threat by a fixed amount, either always or only when the
 * linked team is the cog team. The increase is applied only while the network server is active.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ManualThreatLevelIncrease : MonoBehaviour
{
    [SerializeField] Team m_team;
    [SerializeField] float m_threatLevelIncrease = 0.05f;

    public void RaiseThreatLevelIfCog()
    {
        if (m_team != null && m_team.TeamId == TeamId.Cog)
        {
            RaiseThreatLevel();
        }
    }

    public void RaiseThreatLevel()
    {
        if (NetworkServer.active)
        {
            CogHuntUtils.IncreaseThreat(m_threatLevelIncrease);
        }
    }
}
