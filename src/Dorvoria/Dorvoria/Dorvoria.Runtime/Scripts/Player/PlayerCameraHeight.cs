/*
 * Eases the camera's local height toward the crouch or standing height at m_crouchSpeed units per
 * second, depending on the actuator's crouch state.
 */
using UnityEngine;

public class PlayerCameraHeight : MonoBehaviour
{
    [SerializeField]
    private float m_height = 1.65f;

    [SerializeField]
    private float m_crouchHeight = 1.00f;

    [SerializeField]
    private float m_crouchSpeed = 2.00f;

    [NotNull]
    [SerializeField]
    private CharacterActuator m_actuator = null;

    private void Update()
    {
        var target = m_actuator.CurrentState.Crouching ? m_crouchHeight : m_height;
        var pos = transform.localPosition;
        var current = pos.y;
        if (target != current)
        {
            // MoveTowards never overshoots. Example: with the defaults, going from 1.65 to 1.00 at
            // 2 per second takes 0.325 seconds.
            pos.y = Mathf.MoveTowards(current, target, m_crouchSpeed * Time.deltaTime);
            transform.localPosition = pos;
        }
    }
}
