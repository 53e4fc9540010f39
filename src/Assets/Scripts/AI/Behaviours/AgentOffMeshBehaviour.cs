/*
 * Destroys its game object once it has been updated more than 30 frames since being enabled,
 * unless an InteriorBehaviour reports that the object is inside.
 */
using UnityEngine;

public class AgentOffMeshBehaviour : MonoBehaviour
{
    private int m_counter;

    private void OnEnable()
    {
        m_counter = 0;
    }

    private void Update()
    {
        // The counter resets in OnEnable, so every re-enable grants a fresh 30-frame grace.
        if(m_counter > 30)
        {
            //try check if object is inside
            if (!gameObject.TryGetComponentSafe<InteriorBehaviour>(out var interior) || !interior.IsInside)
            {
                Debug.Log("Destroying agent, because it's too far from NavMesh: " + name, gameObject);
                Destroy(gameObject);
            }
        }
        m_counter++;
    }
}
