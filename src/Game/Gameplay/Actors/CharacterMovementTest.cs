/*
 * Each physics step drives the CharacterActuator on the same object with the fixed input
 * (m_strafe, m_speed) and all three flags off.
 */
using UnityEngine;

public class CharacterMovementTest : MonoBehaviour
{
    [SerializeField] 
    private float m_speed = 6.5f;

    [SerializeField] 
    private float m_strafe = 0;
    
    private CharacterActuator m_actuator;
    
    private void Awake()
    {
        m_actuator = GetComponent<CharacterActuator>();
    }

    private void FixedUpdate()
    {
        m_actuator.Simulate(new Vector2(m_strafe, m_speed), false, false, false);
    }
}
