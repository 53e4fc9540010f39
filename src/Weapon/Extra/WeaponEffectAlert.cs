/*
 * Each handled weapon event raises an enemy alert around the weapon, within m_maxDistance, at most
 * once per m_minimumInterval seconds.
 */
using Rock.Attributes;
using UnityEngine;

/// <summary>
/// Raises enemy alerts if new weapon events happen within time interval
/// </summary>
public class WeaponEffectAlert : WeaponEventReceiver
{
    [SerializeField, Tooltip("Max distance of the alert")]
    private float m_maxDistance = 10;
    [SerializeField, Tooltip("Minimum interval between raising alert")]
    private float m_minimumInterval = 5;
    
    private float m_lastAlert;

    protected override void OnEvent(WeaponEventKind eventType, ref AmmoStats stats)
    {
        // m_lastAlert starts at 0, so events before m_minimumInterval seconds of game time raise
        // no alert. The timestamp moves even when there is no user, which restarts the wait.
        if (Time.time - m_lastAlert >= m_minimumInterval)
        {
            if(Weapon.User != null)
                EnemyAlerts.AddAlert(Weapon.transform.position, m_maxDistance, Weapon.User.GetSelfTarget());
            m_lastAlert = Time.time;
        }
    }
}
