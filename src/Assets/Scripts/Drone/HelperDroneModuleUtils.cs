/*
 * Lets a player recall the module's drone. The recall happens only on the server, only for a drone
 * that has a destination, and posts a system chat message that names the player.
 */
using UnityEngine;
using UnityEngine.Networking;

public class HelperDroneModuleUtils : MonoBehaviour {
    [NotNull, SerializeField]
    private HelperDroneModule m_module;

    private void Reset() {
        TryGetComponent(out m_module);
    }

    public void Return(GameObject player) {
        if (NetworkServer.active && m_module.Drone != null && m_module.Drone.HasDestination) {
            m_module.Drone.Return();
            HelperDroneExtensions.AddSystemChatMessage(m_module, false, player);
        }
    }
}
