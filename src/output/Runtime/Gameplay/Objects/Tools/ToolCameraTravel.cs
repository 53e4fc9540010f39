/*
 * Each frame, random-walks a 2D direction and nudges the user's yaw by its y and the look pivot's
 * pitch by its x, at m_angularSpeed degrees per second per unit of direction.
 */
using UnityEngine;

/// <summary>
/// Drifts tools in directions as agent is traveling in said direction
/// </summary>
public class ToolCameraTravel : MonoBehaviour
{
    [SerializeField] 
    private float m_angularSpeed = 0.1f;

    [SerializeField, Range(0, 360)] 
    [Tooltip("How much can direction change")]
    private float m_directionChange = 360f;

    [NotNull]
    [SerializeField] 
    private Tool m_tool;

    private Vector2 m_direction;

    [DisplayPlay] 
    public Vector2 Direction => m_direction;

    private void Update()
    {
        // Determine direction change

        if (m_direction == Vector2.zero)
        {
            m_direction = Vector2Extensions.Rotate(Vector2.right, Random.value * 360f);
        }
        else
        {
            // The turn is uniform within ±m_directionChange/2 degrees, so the default 360 allows
            // any new heading each frame; a zero direction is reseeded at a random angle.
            var change = Random.Range(-1f, 1f) * m_directionChange * 0.5f;
            m_direction = m_direction.Rotate(change);
        }
        
        // Apply change to agent

        var delta = m_direction * (m_angularSpeed * Time.deltaTime);
        m_tool.User.transform.localEulerAngles += new Vector3(0f, delta.y, 0f);
        m_tool.User.LookAt.LookPivot.transform.localEulerAngles += new Vector3(delta.x, 0f, 0f);
    }
}
