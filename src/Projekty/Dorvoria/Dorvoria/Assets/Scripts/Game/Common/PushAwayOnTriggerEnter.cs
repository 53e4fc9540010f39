/*
 * On the server, a collider on the Agent layer that has no rigidbody and belongs to a
 * PlayerMovement is pushed when it enters this trigger. The push direction runs from an offset
 * point to the collider's nearest point, with its elevation clamped to the angle limits. Each
 * collider is pushed once until it exits or this component is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(Collider))]
public class PushAwayOnTriggerEnter : MonoBehaviour
{
    [SerializeField]
    [Tooltip("The offset from the transform from which the direction of the pushing will be calculated.")]
    Vector3 m_offset = Vector3.zero;
    [SerializeField]
    [Tooltip("The power of the force that will be applied to the object")]
    float m_power = 1f;
    [SerializeField]
    [Tooltip("The minimum elevation angle under which the player can be pushed away")]
    float m_minAngle = 10f;
    [SerializeField]
    [Tooltip("The maximum elevation angle under which the player can be pushed away")]
    float m_maxAngle = 60f;
    [NotNull]
    [SerializeField]
    [Tooltip("Transform of the root to decide the direction of push when there is ambiguity")]
    Transform m_rootTransform = null;

    /// <summary>
    /// Holds colliders already pushed that have not yet exited. It is cleared on disable, so
    /// re-enabling allows fresh pushes.
    /// </summary>
    List<Collider> m_pushed = new List<Collider>();

    void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
            return;

        if (other.gameObject.layer != Layers.Agent)
            return;

        if (other.attachedRigidbody != null)
            return;

        // Blocks repeated pushes while the same collider stays inside the trigger.
        if (m_pushed.Contains(other))
            return;

        var movement = other.GetComponentInParent<PlayerMovement>();

        if (movement == null)
            return;

        var pushPoint = transform.localToWorldMatrix.MultiplyPoint(m_offset);
        var closestPoint = other.ClosestPoint(pushPoint);
        var pushDir = closestPoint - pushPoint;
        // Runs from the root to the contact point, and is used only when the push direction is
        // exactly vertical.
        var playerDir = closestPoint - m_rootTransform.position;

        pushDir = SetWithinLimits(pushDir, m_minAngle, m_maxAngle, playerDir);

        // The direction is unit length, so m_power is the resulting speed.
        movement.ApplyVelocity(pushDir * m_power);

        m_pushed.Add(other);
    }

    void OnTriggerExit(Collider other)
    {
        if (!NetworkServer.active)
            return;

        if (other.gameObject.layer != Layers.Agent)
            return;

        if (other.attachedRigidbody != null)
            return;

        m_pushed.Remove(other);
    }

    void OnDisable()
    {
        m_pushed.Clear();
    }

    /// <summary>
    /// Elevation is measured from straight up, so the limits are converted first. With 10 and 60
    /// degrees, the accepted range is 30 to 80 degrees from up. A direction outside that range is
    /// replaced by up, tilted toward the direction by the nearer bound. For example, a horizontal
    /// push (90 from up) becomes a unit vector 10 degrees above horizontal.
    /// </summary>
    static Vector3 SetWithinLimits(Vector3 direction, float minAngle, float maxAngle, Vector3 bodyDirection)
    {
        var minAngleInv = 90f - minAngle;
        var maxAngleInv = 90f - maxAngle;

        direction = direction.normalized;

        var elevation = Mathf.Acos(Vector3.Dot(Vector3.up, direction)) * Mathf.Rad2Deg;

        if (elevation >= maxAngleInv && elevation <= minAngleInv)
            return direction;

        var axis = Vector3.Cross(Vector3.up, direction);
        
        // At exactly 0 or 180 degrees the cross product with up is zero, so the body direction
        // supplies the tilt axis.
        if(elevation == 0 || elevation == 180)
            axis = Vector3.Cross(Vector3.up, bodyDirection);

        // Set angle to correct values
        var rotation = Quaternion.AngleAxis(elevation < maxAngleInv ? maxAngleInv : minAngleInv, axis);

        return rotation * Vector3.up;
    }
}
