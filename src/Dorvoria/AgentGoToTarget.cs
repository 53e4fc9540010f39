/*
 * Each frame copies the Target's position into the NavMeshMovement destination and enables
 * movement, and disables movement while Target is null.
 */
using UnityEngine;

public class AgentGoToTarget : MonoBehaviour
{
    public Transform Target;
    [NotNull]
    [SerializeField]
    private NavMeshMovement m_movement;

    private void Update()
    {
        if (Target != null)
        {
            m_movement.Destination = Target.position;
            m_movement.enabled = true;
        }
        else
        {
            m_movement.enabled = false;
        }
    }
}
