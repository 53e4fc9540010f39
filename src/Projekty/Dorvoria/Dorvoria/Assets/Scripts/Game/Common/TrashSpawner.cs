/*
 * Creates a copy of the trash prefab at this object's position and rotation on the server, gives
 * its rigidbody, if it has one, a random starting linear and angular velocity between the
 * configured bounds, then spawns it over the network.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Component that alows for spawning of trash objects , for easier construction of simple destructon gameplay
/// </summary>
public class TrashSpawner : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private NetworkIdentity m_trashPrefab = null;
    [SerializeField]
    [Tooltip("Trash linear velocity after spawn, in local space of the trash (m/s)")]
    private Vector3 m_trashLinearVelocityMin = Vector3.zero;
    [SerializeField]
    [Tooltip("Trash linear velocity after spawn, in local space of the trash (m/s)")]
    private Vector3 m_trashLinearVelocityMax = Vector3.zero;
    [SerializeField]
    [Tooltip("Trash angular velocity after spawn, in local space of the trash (deg/s)")]
    private Vector3 m_trashAngularVelocityMin = Vector3.zero;
    [SerializeField]
    [Tooltip("Trash angular velocity after spawn, in local space of the trash (deg/s)")]
    private Vector3 m_trashAngularVelocityMax = Vector3.zero;

    /// <summary>
    /// Function that spawns the trash, this only works on the server
    /// </summary>
    public void SpawnTrash()
    {
        // Clients return here without creating anything, so only the server instantiates and
        // spawns trash.
        if (!NetworkServer.active)
            return;

        var trash = Instantiate(m_trashPrefab, transform.position, transform.rotation);
        trash.gameObject.SetActive(true);

        if (trash.TryGetComponent(out Rigidbody rb))
        {
            // Each axis is picked separately as min + (max - min) * a random value in 0..1; for
            // example, min 1, max 3 and random 0.5 give 2.
            var vel = m_trashLinearVelocityMin + (Vector3.Scale(m_trashLinearVelocityMax - m_trashLinearVelocityMin, new Vector3(Random.value, Random.value, Random.value)));
            var rot = m_trashAngularVelocityMin + (Vector3.Scale(m_trashAngularVelocityMax - m_trashAngularVelocityMin, new Vector3(Random.value, Random.value, Random.value)));

            rb.AddRelativeForce(vel, ForceMode.VelocityChange);
            // The angular bounds are in degrees per second, so they are converted to radians, and
            // VelocityChange applies them regardless of mass.
            rb.AddRelativeTorque(rot * Mathf.Deg2Rad, ForceMode.VelocityChange);
        }

        NetworkServer.Spawn(trash);
    }
}
