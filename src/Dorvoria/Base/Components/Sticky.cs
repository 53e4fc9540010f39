/*
 * On the first collision with an object on one of m_stickyLayers, the body becomes kinematic and
 * its position in the contact object's local space is recorded. Every FixedUpdate then puts the
 * object back at that local point, so it follows the target's position but not its rotation.
 * Disabling clears the stick and makes the body non-kinematic again.
 */
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// Prevent movement after colliding with objects on specific layers.
/// </summary>
public class Sticky : MonoBehaviour
{
    [NotNull, SerializeField]
    private Rigidbody m_body;

    [SerializeField]
    private LayerMask m_stickyLayers = ~0;

    private bool m_sticked;
    private GameObject m_stickTarget;
    private Vector3 m_stickPosition;

    private void OnDisable()
    {
        m_sticked = false;
        m_stickTarget = null;
        m_body.isKinematic = false;
    }

    private void OnCollisionEnter(Collision collision)
    {
        // The m_sticked check keeps later collisions from replacing the first target.
        if (!m_sticked && m_stickyLayers.Contains(collision.collider.gameObject.layer))
        {
            m_body.isKinematic = true;
            m_sticked = true;
            m_stickTarget = collision.collider.gameObject;
            m_stickPosition = m_stickTarget.transform.InverseTransformPoint(transform.position);
        }
    }

    private void FixedUpdate()
    {
        if (m_sticked && m_stickTarget != null)
            transform.position = m_stickTarget.transform.TransformPoint(m_stickPosition);
    }
}
