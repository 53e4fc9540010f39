/*
 * Turns changes in the object's forward direction into an animator Rotation float between -1 and
 * 1. While the object turns, the value ramps toward the side of the turn at m_rotationChangeSpeed
 * per second. While the forward stays the same, the value decays back to zero.
 */
using UnityEngine;

/// <summary>
/// Translates targeted parent object rotation to orientational animation.
/// </summary>
[DefaultExecutionOrder(10)]
public class CogRotationToAnimation : MonoBehaviour
{
    /// <summary>
    /// A dot product above this means the direction changed by less than about 1.8 degrees.
    /// </summary>
    private const float m_rotationDotThreshold = 0.9995f;
    
    [SerializeField, NotNull] private Animator m_animator = default;
    [SerializeField] private float m_rotationChangeSpeed = 1f;

    /// <summary>
    /// Reference forward (staying orthogonal) when last animation tick happened.
    /// </summary>
    private Vector3 m_previousForward;

    private void OnEnable()
    {
        m_previousForward = transform.forward;
    }

    private void OnDisable()
    {
        ResetRotation();
    }

    /// <summary>
    /// Put rotation back to neutral pose.
    /// </summary>
    public void ResetRotation()
    {
        m_animator.SetFloat(AnimatorHash.Rotation, 0f);
        m_previousForward = transform.forward;
    }

    private void Update()
    {
        // Unity's Vector3 equality treats nearly equal vectors as equal.
        if (m_previousForward == transform.forward)
        {
            float previousValue = m_animator.GetFloat(AnimatorHash.Rotation);
            if (previousValue > 0f)
            {
                // E.g. a value of 0.5 at speed 1 over a 0.1 s frame drops to 0.4, clamped so it
                // does not cross zero.
                previousValue = Mathf.Clamp01(previousValue - m_rotationChangeSpeed * Time.deltaTime);
            }
            else if (previousValue < 0f)
            {
                previousValue = Mathf.Clamp(previousValue + m_rotationChangeSpeed * Time.deltaTime, -1f, 0f);
            }
            else
            {
                return;
            }
            
            m_animator.SetFloat(AnimatorHash.Rotation, previousValue);
        }
        else
        {
            // The sign of the cross product along the up axis tells the turn direction.
            float m_rotationDir = Vector3.Dot(Vector3.Cross(m_previousForward, transform.forward), transform.up);
            float dot = Vector3.Dot(m_previousForward, transform.forward);
            float updatedValue = m_animator.GetFloat(AnimatorHash.Rotation);
            
            // Tiny turns from rest are ignored without updating m_previousForward, so slow turns
            // build up until they pass the threshold.
            if (dot > m_rotationDotThreshold && updatedValue == 0)
                return;
            
            // Only the sign of the turn matters, e.g. a 0.02 s frame at speed 1 moves the value by
            // 0.02 either way.
            updatedValue = Mathf.Clamp(
                updatedValue + Mathf.Sign(m_rotationDir) * m_rotationChangeSpeed * Time.deltaTime, -1f, 1f);
            m_animator.SetFloat(AnimatorHash.Rotation, updatedValue);
            m_previousForward = transform.forward;
        }
    }
}
