/*
 * Tells crews when every opened mining module on a drillship has its drone back at Idle. On the
 * server, each drone state change of the watched module runs HasMiningFinished over the whole
 * drillship system. If all modules are done, the notification plays directly for a local player
 * and goes by static RPC to each other connected player whose crew owns this drillship.
 */
using UnityEngine.Networking;
using System;
using UnityEngine;

[DefaultExecutionOrder(2)]
public class MiningFinishedNotification : NetworkBehaviour
{
    /// <summary>
    /// Static RPC that plays the passed notification on the receiving client.
    /// </summary>
    private static readonly StaticRpcCall<HudNotification> m_sendNotification = new StaticRpcCall<HudNotification>(data =>
    {
        data.Play();
    }, true);

    [NotNull]
    [SerializeField]
    private MiningDroneModule m_module;

    [NotNull]
    [SerializeField]
    private HudNotification m_notification;

    private Action<HelperDrone> m_droneStateChanged;

    private void Awake()
    {
        m_droneStateChanged = OnDroneStateChanged;
        m_module.Module.DroneStateChanged += m_droneStateChanged;
    }

    private void OnDestroy()
    {
        m_module.Module.DroneStateChanged -= m_droneStateChanged;
    }

    private void OnDroneStateChanged(HelperDrone drone)
    {
        // Only an Idle transition on an opened module can finish mining, so other states skip the
        // system-wide scan.
        if (NetworkServer.active && drone != null && drone.CurrentState == HelperDroneState.Idle && m_module.Module.PackableModule.IsOpened &&
            HasMiningFinished())
        {
            foreach (var player in Player.Players)
            {
                if (player.connectionToClient != null && HasDrillship(player.gameObject.AsCrew(), m_module.Module.Drillship.GetGameObject()))
                {
                    if (player.isLocalPlayer)
                    {
                        m_notification.Play();
                    }
                    else
                    {
                        m_sendNotification.CallRpc(m_notification, player.connectionToClient);
                    }
                }
            }
        }
    }

    private static bool HasDrillship(TrainCrewMember crewMember, GameObject drillship)
    {
        foreach (var spawned in crewMember.Drillships)
        {
            if (spawned.Value.AsGameObject() == drillship)
            {
                return true;
            }
        }

        return false;
    }

    private bool HasMiningFinished()
    {
        foreach (var module in m_module.System.Modules)
        {
            // An opened module with no MiningDrone, or whose drone is in any state but Idle, means
            // mining is still under way; closed modules are ignored.
            if (module.Module.PackableModule.IsOpened && (module.Drone == null || module.Drone.Drone.CurrentState != HelperDroneState.Idle))
            {
                return false;
            }
        }

        return true;
    }
}
