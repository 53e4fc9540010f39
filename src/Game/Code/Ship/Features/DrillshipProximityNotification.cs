/*
 * Each frame, if the local player stands inside the ship wagons' proximity zones, inflated by a
 * margin in meters, the notification's PlayIfNotPlaying is called.
 */
using UnityEngine;

public class DrillshipProximityNotification : MonoBehaviour
{
    [NotNull, SerializeField, Tooltip("Notification that will be shown to the local player near an exploding ship")]
    private HudNotification m_notification;
    [SerializeField, Tooltip("How much should the proximity zones be inflated to show the player the notification (in meters)")]
    private float m_inflationSize = 5f;
    [NotNull, SerializeField]
    private TrainWagons m_wagons;

    private bool IsInside(Vector3 position) => m_wagons.IsInProximity(position, m_inflationSize);

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor. That fills the wagons
    /// reference from the parents.
    /// </summary>
    private void Reset() => m_wagons = GetComponentInParent<TrainWagons>();

    private void Update()
    {
        GameObject player = Player.Local;
        if (player != null && IsInside(player.transform.position))
        {
            m_notification.PlayIfNotPlaying();
        }
    }
}
