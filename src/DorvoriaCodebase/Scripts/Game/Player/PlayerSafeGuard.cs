/*
 * Stops a player from being stranded. Each frame, if the player is in exactly one unleavable zone
 * and has strayed far outside its collider bounds, they are moved back to the bounds' center. Far
 * below the world with no active zones, the player is reset instead. TryResetPlayer places a
 * transform on the primary drillship's first grid and restarts its movement components.
 * ResetPlayer falls back to dropping the player onto whatever a downward raycast hits, and
 * PlayerRespawn also uses TryResetPlayer for respawn placement.
 */
using System.Linq;
using UnityEngine;

public class PlayerSafeGuard : MonoBehaviour
{
    [SerializeField, Tooltip("How far from zone transform must player be to trigger detection")]
    private float m_detectionDistance = 10.0f;
    [SerializeField, Tooltip("How far from zone corner must player be to trigger reset")]
    private float m_cornerDistance = 8.0f;

    [NotNull]
    [SerializeField]
    private PlayerZoneDetector m_detector;

    private void Update()
    {
        var zones = m_detector.ActiveZones;
        if (zones.Count == 1 && m_detector.PrimaryZone.TryGetComponentSafe(out PlayerZoneUnleavable zoneUnleavable))
        {
            // First a cheap squared-distance test against the zone origin, then a test against the
            // bounds' half-diagonal plus the corner margin. With extents magnitude 20 and a margin
            // of 8, the reset triggers beyond 28 from the center.
            if ((m_detector.PrimaryZone.transform.position - transform.position).sqrMagnitude > m_detectionDistance*m_detectionDistance)
            {
                var zoneCollider = m_detector.PrimaryZone.GetComponentInChildren<Collider>();
                if (zoneCollider != null)
                {
                    if ((zoneCollider.bounds.center - transform.position).magnitude > zoneCollider.bounds.extents.magnitude + m_cornerDistance)
                    {
                        transform.position = zoneCollider.bounds.center + Vector3.down;
                        // Syncing transforms makes physics see the teleport immediately rather
                        // than at the next simulation step.
                        Physics.SyncTransforms();
                    }
                }
            }
        }
        else if (transform.position.y < -5000.0f) // VSC-2893
        {
            zones = m_detector.ActiveZones;
            if (zones.Count == 0)
            {
                ResetPlayer(gameObject); // Fail safe, move him somewhere where he can not be self Killed
            }
        }
    }

    public static bool TryResetPlayer(TrainCrew drillshipCrew, Transform player)
    {
        // This needs a drillship with at least one grid. Otherwise it returns false so the caller
        // can use its own fallback.
        if (drillshipCrew.TryGetComponentSafe(out Drillship drillship)
            && drillship.GridCount > 0)
        {
            var grid = drillship.GetGrid(0);
            // Half a unit above the first grid's world center.
            player.transform.position = grid.WorldCenter + Vector3.up * 0.5f;

            if (player.TryGetComponent(out Rigidbody rb))
            {
                rb.linearVelocity = default;
            }
            if (player.TryGetComponent(out CharacterController characterController))
            {
                // The controller components are toggled off and on so they restart at the new
                // position.
                characterController.enabled = false;
                characterController.enabled = true;
            }
            if (player.TryGetComponent(out CharacterActuator characterActuator))
            {
                characterActuator.enabled = false;
                characterActuator.enabled = true;
            }

            return true;
        }
        return false;
    }

    public static void ResetPlayer(GameObject player)
    {
        var drillshipCrew = player.AsCrew().PrimaryDrillship;
        if (!TryResetPlayer(drillshipCrew, player.transform))
        {
            Vector3 pos = player.transform.position;
            // The ray starts at y 3000 and reaches 10000 down, covering ground to y −7000 on all
            // layers while ignoring triggers. If nothing is hit, the player stays where they are.
            pos.y = 3000f;
            if (player.scene.GetPhysicsScene().Raycast(pos, Vector3.down, out var hit, 10000f, ~0, QueryTriggerInteraction.Ignore))
            {
                player.transform.position = hit.point;
                return; // Success
            }
        }
    }
}
