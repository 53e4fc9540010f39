/*
 * Lifts a NavMeshAgent so it stands on any height map above the navmesh surface, by adjusting the
 * agent's baseOffset every frame. The height map instances around the agent are cached for a block
 * of cells and fetched again only when the agent leaves the cached bounds. The highest height
 * under the agent, never lower than the navmesh, sets the offset. When NavMeshMovement is paused
 * or disabled, the transform is moved directly.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.AI;

public class AgentHeightMapNavigation : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private NavMeshAgent m_agent;

    [NotNull]
    [SerializeField]
    private NavMeshMovement m_movement;

    [SerializeField]
    private float m_baseOffset;

    [SerializeField]
    [Tooltip("How many cells to cache in each direction")]
    private int m_cacheCellDist = 2;

    /// <summary>
    /// Default bounds have zero size, so the first Update practically always fetches cells;
    /// UpdateCells resets them to force a new fetch.
    /// </summary>
    private Bounds m_currentBounds;

    private List<HeightMapInstance> m_heightMaps = new List<HeightMapInstance>(4);

    private void Update()
    {
        if (m_agent.isActiveAndEnabled && m_agent.isOnNavMesh && !m_agent.isStopped)
        {
            // Removes the offset applied on the previous frame to get the position on the navmesh.
            var agentPosition = transform.position - Vector3.up * m_agent.baseOffset;
            if (!m_currentBounds.Contains(agentPosition))
            {
                m_heightMaps.Clear();
                m_currentBounds = HeightMaps.GetCells(agentPosition, m_cacheCellDist, out var cellMin, out var cellMax);
                HeightMaps.GetInstances(cellMin, cellMax, m_heightMaps);
            }

            // Starting from the navmesh height means a height map below the agent can never lower
            // it.
            var maxHeight = agentPosition.y;
            foreach (var heightMap in m_heightMaps)
            {
                if (heightMap.TryGetHeight(agentPosition, out var height))
                    maxHeight = Mathf.Max(maxHeight, height);
            }

            // With m_baseOffset 0.1, a navmesh y of 5 and a height map at 7, the offset becomes
            // 2.1.
            m_agent.baseOffset = m_baseOffset + maxHeight - agentPosition.y;
            // When movement is not driving the transform, the new offset would not show, so it is
            // applied here.
            if (m_movement.IsPaused || !m_movement.enabled)
                transform.position = agentPosition + Vector3.up * m_agent.baseOffset;
        }
    }

    private void OnDrawGizmosSelected()
    {
        // Uses only the cached height maps, so outside play mode the list is empty and the gizmo
        // stays white at the navmesh point.
        var navPos = m_agent.nextPosition;
        var success = false;

        var worldMaxHeight = navPos.y;
        foreach (var heightMap in m_heightMaps)
        {
            if (heightMap.TryGetHeight(navPos, out var height))
            {
                worldMaxHeight = Mathf.Max(worldMaxHeight, height);
                success = true;
            }
        }

        var worldPos = navPos;
        worldPos.y = worldMaxHeight;

        Gizmos.color = success ? Color.green : Color.white;
        Gizmos.DrawLine(navPos, worldPos);
        Gizmos.DrawWireSphere(worldPos, 0.5f);
    }

    [Button(FlagsEx.PlayMode)]
    private void UpdateCells()
    {
        m_currentBounds = new Bounds();
    }
}
