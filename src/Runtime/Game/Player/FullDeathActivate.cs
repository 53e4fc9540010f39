/*
 * Enables the full-death behaviour each frame exactly while the player's health is dead and
 * revival is not possible.
 */
using UnityEngine;

public class FullDeathActivate : MonoBehaviour
{
    [SerializeField, NotNull]
    private PlayerRespawn m_respawn;

    [SerializeField, NotNull]
    private MonoBehaviour m_fullDeath;
    
    private void Update()
    {
        m_fullDeath.enabled = m_respawn.Health.IsDead && !m_respawn.CanRevive;
    }
}
