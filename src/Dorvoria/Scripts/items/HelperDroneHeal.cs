/*
 * On the server, heals the drone's health to full whenever it enters Ready, crediting the module's
 * object as the source.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Heal drone to full when it is at module
/// </summary>
public class HelperDroneHeal : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private HelperDrone m_drone;
    [NotNull]
    [SerializeField]
    private Health m_health;
    private void Awake()
    {
        m_drone.StateChanged += OnStateChanged;
    }
    private void OnDestroy()
    {
        m_drone.StateChanged -= OnStateChanged;
    }

    private void OnStateChanged()
    {
        if (NetworkServer.active && m_drone.CurrentState == HelperDroneState.Ready)
        {
            m_health.SetHealthLevel(1.0f, m_drone.Module.GetGameObject(), DamageType.Healing);
        }
    }
}
