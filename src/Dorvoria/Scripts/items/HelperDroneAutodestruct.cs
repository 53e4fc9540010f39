/*
 * On the server, raises a death event on the drone's object when its state changes to Working
 * while it has no host module.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Destruct drone when module is destroyed
/// </summary>
public class HelperDroneAutodestruct : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private HelperDrone m_drone;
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
        if (NetworkServer.active && m_drone.Module == null && m_drone.CurrentState == HelperDroneState.Working)
        {
            gameObject.Raise(new DeathEvent(null, DamageType.Unknown));
        }
    }
}
