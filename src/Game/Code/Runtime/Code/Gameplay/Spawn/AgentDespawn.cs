/*
 * Steers a spawned agent toward the point where it leaves the world, then removes it. The despawn
 * point comes from one of two places. The first is an AgentSpawner, either set directly or looked
 * up lazily through AgentSpawnerSystem by spawn type. The second is a position, given either
 * absolutely or relative to a Transform. TryGetDestination reports that point, and Despawn hands
 * the agent to the spawner or, failing that, to a UnitSpawner according to Mode. Save and LateLoad
 * carry only the spawner reference and the position target, never the Initialize settings.
 */
using System;
using Reactor;
using Shared;
using UnityEngine;

public class AgentDespawn : MonoBehaviour, IPersistentBehaviourLateLoad<DataAgentDespawner>,
    IPersistentBehaviourBase<DataAgentDespawner>, IPersistentSaveCondition
{
    /// <summary>
    /// Chooses what Despawn does when no AgentSpawner is set: Wait leaves the agent alone, while
    /// Deactivate and Destroy both call UnitSpawner.DespawnSafe, Destroy passing an extra true.
    /// </summary>
    public enum Mode
    {
        Wait,
        Deactivate,
        Destroy
    }

    [NotNull]
    [SerializeField]
    private Agent m_agent;

    [SerializeField]
    [ValidateComponents]
    private SpawnBehaviour m_spawnBehaviour;

    private AgentSpawnerSystem m_spawnerSystem;
    private SpawnType m_spawnType;

    private UnitSpawner m_unitSpawner;
    private Mode m_unitSpawnerMode;

    private AgentSpawner m_agentSpawner;
    private Transform m_despawnTarget;
    /// <summary>
    /// Doubles as the has-target flag; when m_despawnTarget is null it is an absolute world
    /// position, otherwise a local offset in that Transform's space.
    /// </summary>
    private Vector3? m_despawnOffset;
    private float m_despawnDistance;

    [Validate("Component should be disabled by default", Mode = ValidationInspectorMode.DuringEditMode)]
    protected bool ValidateDisabled => !enabled;

    private void Reset()
    {
        TryGetComponent(out m_agent);
        TryGetComponent(out m_spawnBehaviour);
    }

    public void Initialize(AgentSpawnerSystem spawnerSystem, SpawnType spawnType, Mode unitSpawnerMode,
        UnitSpawner unitSpawner = null)
    {
        m_spawnerSystem = spawnerSystem;
        m_spawnType = spawnType;
        m_unitSpawner = unitSpawner;
        m_unitSpawnerMode = unitSpawnerMode;
    }

    /// <summary>
    /// Clears the spawner-system lookup, so only an explicit SetTarget or the unit spawner mode
    /// decides how the agent leaves.
    /// </summary>
    public void Initialize(Mode mode, UnitSpawner spawner = null)
    {
        m_spawnerSystem = null;
        m_spawnType = null;
        m_unitSpawnerMode = mode;
        m_unitSpawner = spawner;
    }

    /// <summary>
    /// Nulling the offset is enough to drop a position target, because TryGetDestination checks the
    /// offset before it reads m_despawnTarget.
    /// </summary>
    public void ClearTarget()
    {
        m_agentSpawner = null;
        m_despawnOffset = null;
    }

    public void SetTarget(AgentSpawner spawner)
    {
        m_agentSpawner = spawner;
    }

    public void SetTarget(Transform target, Vector3 offset, float distance)
    {
        if (target == null)
            throw new ArgumentException("Target cannot be null", nameof(target));
        m_despawnTarget = target;
        m_despawnOffset = offset;
        m_despawnDistance = distance;
    }

    public void SetTarget(Vector3 worldPosition, float distance)
    {
        // A null transform marks the offset as an absolute world position.
        m_despawnTarget = null;
        m_despawnOffset = worldPosition;
        m_despawnDistance = distance;
    }

    public bool TryGetDestination(out Vector3 destination, out float distance)
    {
        if (isActiveAndEnabled)
        {
            // find agent spawner if null
            if (m_agentSpawner != null || m_spawnerSystem != null && m_spawnerSystem.TryGetDespawn(m_spawnType, out m_agentSpawner))
            {
                // The lookup above writes straight into m_agentSpawner, so a found spawner is
                // cached for later calls and for Despawn; arrival distance is half the agent's
                // target radius.
                destination = m_agentSpawner.SpawnLocation.position;
                distance = m_agent.Target.Radius * 0.5f;
                return true;
            }

            if (m_despawnOffset != null)
            {
                // This is a plain reference comparison, not Unity's overloaded ==. A never-set
                // transform takes this branch, while a destroyed one fails both checks and falls
                // through to false.
                if ((object) m_despawnTarget == null)
                {
                    destination = m_despawnOffset.Value;
                    distance = m_despawnDistance;
                    return true;
                }

                if (m_despawnTarget != null)
                {
                    destination = m_despawnTarget.TransformPoint(m_despawnOffset.Value);
                    distance = m_despawnDistance;
                    return true;
                }
            }
        }

        destination = default(Vector3);
        distance = 0;
        return false;
    }

    public void Despawn()
    {                
        // No spawner lookup happens here, so only a spawner set by SetTarget or found by an
        // earlier TryGetDestination is used.
        if (m_agentSpawner != null)
        {
            // spawner despawn is async (returned by pool), so make sure unit gets teleported before
            if ((m_agentSpawner.SpawnLocation.position - m_agent.transform.position).sqrMagnitude >
                m_agent.Target.Radius * 4)
                m_agent.transform.position = m_agentSpawner.SpawnLocation.position;

            // When a SpawnBehaviour is present, it takes over the despawn and is given the
            // spawner.
            if (m_spawnBehaviour != null)
            {
                m_spawnBehaviour.OnDespawning(m_agentSpawner);
            }
            else
            {
                m_agentSpawner.Despawn(m_agent.gameObject);
            }
        }
        else if (m_unitSpawnerMode == Mode.Deactivate)
        {
            m_unitSpawner.DespawnSafe(m_agent);
        }
        else if (m_unitSpawnerMode == Mode.Destroy)
        {
            m_unitSpawner.DespawnSafe(m_agent, true);
        }
    }

    /// <summary>
    /// Agents with neither a spawner nor a position target produce no save entry.
    /// </summary>
    bool IPersistentSaveCondition.ShouldSave() => m_agentSpawner != null || m_despawnOffset.HasValue;

    void IPersistentBehaviourBase<DataAgentDespawner>.Save(DataAgentDespawner data)
    {
        data.Spawner = PersistenceExtensions.SaveReference(m_agentSpawner);
        data.HasTarget = m_despawnOffset.HasValue;
        if (data.HasTarget)
        {
            // Uses the same reference check as TryGetDestination to record whether the offset is a
            // world position.
            data.UseAbsolutePosition = (object) m_despawnTarget == null;
            data.Target = PersistenceExtensions.SaveReference(m_despawnTarget);
            data.Offset = m_despawnOffset.Value;
            data.Distance = m_despawnDistance;
        }
    }

    void IPersistentBehaviourLateLoad<DataAgentDespawner>.LateLoad(DataAgentDespawner data)
    {
        m_agentSpawner = PersistenceExtensions.LoadReference<AgentSpawner>(data.Spawner);

        // If the saved target transform cannot be resolved, the whole position target is dropped
        // rather than the offset being reused as an absolute position.
        if (data.HasTarget && data.TryLoadTarget(out var unit))
        {
            m_despawnTarget = unit;
            m_despawnOffset = data.Offset;
            m_despawnDistance = data.Distance;
        }
        else
        {
            m_despawnTarget = null;
            m_despawnOffset = null;
            m_despawnDistance = 0;
        }
    }
}
