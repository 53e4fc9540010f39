/*
 * Each frame it asks the referenced turret to rotate toward zero yaw and pitch, passing
 * m_speedMultiplier. Reset fills m_turret by searching the object's parents.
 */
using Unity.Mathematics;
using UnityEngine;

/// <summary>
///     reset turret barrel rotation to identity
/// </summary>
public class TurretResetBarrel : MonoBehaviour
{
    [NotNull, SerializeField] Turret m_turret;
    [SerializeField, Tooltip("Rotation speed multiplier when resetting barrel")] float m_speedMultiplier = 3.5f;

    void Reset()
    {
        gameObject.TryGetComponentInParent(out m_turret);
    }

    void Update()
    {
        m_turret.RotateTowardsAngle(Vector2.zero, m_speedMultiplier);
    }
}
