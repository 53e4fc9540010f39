/*
 * Network visibility for drones: a drone on a player team is visible to every connection, and any
 * other drone falls back to the base distance-based check.
 */
using UnityEngine.Networking;

public class HelperDroneSyncBehaviour : NetworkDistanceSyncBehaviour {
    [NotNull]
    [UnityEngine.SerializeField]
    private Target m_target;

    public override bool OnCheckObserver(NetworkConnection conn, bool currentlyVisible) {
        return m_target.Team.IsPlayer() || base.OnCheckObserver(conn, currentlyVisible);
    }
}
