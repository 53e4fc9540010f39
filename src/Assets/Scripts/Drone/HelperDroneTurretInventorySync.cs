/*
 * Gives players who are remote-controlling this drone's turret the highest sync priority for its
 * inventory. Other players get the base priority. The turret's ActiveUsers component is looked up
 * once and then cached.
 */
using UnityEngine;

public class HelperDroneTurretInventorySync : InventorySync {
    [NotNull, SerializeField]
    private Turret m_turret;

    private ActiveUsers m_controllerUsers;

    protected override float GetPriority(int clientConnectionId, GameObject player, Vector3 playerPosition) {
        if (m_turret.RemoteController.TryCacheComponentSafe(ref m_controllerUsers) && m_controllerUsers.Contains(player)) {
            // Controllers rank above any player that the base method scores.
            return float.MaxValue;
        }

        return base.GetPriority(clientConnectionId, player, playerPosition);
    }
}
