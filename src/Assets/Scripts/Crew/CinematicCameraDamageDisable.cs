/*
 * Deactivates its own GameObject once the local player takes damage or dies. The handlers are
 * stored as delegates in Awake so that the same instances can be unsubscribed. OnEnable subscribes
 * only when a local player exists, and OnDisable unsubscribes from that player.
 */
using UnityEngine;

/// <summary>
///  Disable a cinematic camera if the player takes damage or dies.
/// </summary>
public class CinematicCameraDamageDisable : MonoBehaviour
{
    private GameObject m_player;
    private EventHandler<DamageEvent> m_onDamage;
    private EventHandler<DeathEvent> m_onDeath;

    private void Awake()
    {
        m_onDamage = OnDamage;
        m_onDeath = OnDeath;
    }

    private void OnEnable()
    {
        if (Player.Local != null)
        {
            m_player = Player.Local.gameObject;
            m_player.Subscribe(m_onDamage);
            m_player.Subscribe(m_onDeath);
        }
    }

    private void OnDisable()
    {
        if (m_player != null)
        {
            m_player.Unsubscribe(m_onDamage);
            m_player.Unsubscribe(m_onDeath);
        }
    }

    private void OnDamage(DamageEvent eventArgs)
    {
        gameObject.SetActive(false);
    }

    private void OnDeath(DeathEvent eventArgs)
    {
        gameObject.SetActive(false);
    }
}
