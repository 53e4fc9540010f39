/*
 * Runs an agent's spawn and despawn sequence for an AgentSpawner. OnSpawning raises a Spawned
 * state event, disables the brain and listed behaviours, and poses the animators as despawned.
 * OnSpawned starts the spawn animation, restarts a routine that re-enables them, and may glide the
 * agent onto the NavMesh. OnDespawning disables them again and restarts a routine that hands the
 * object back to the stored spawner.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class SpawnBehaviour : SpawnBehaviourBase {
    [NotNull]
    [SerializeField]
    private BrainComponent m_brain;
    
    [NotNull]
    [SerializeField]
    private Health m_health;
    
    [NotNull]
    [SerializeField]
    private Animator[] m_animators;
    
    [NotNull]
    [SerializeField]
    private Behaviour[] m_active;

    [SerializeField]
    private NavMeshAgent m_agent;

    [SerializeField]
    private float m_targetInterpolationDelay = 0;

    [SerializeField]
    private float m_spawnDuration = 2f;
    
    [SerializeField]
    private float m_despawnDuration = 2f;

    private Routine m_spawnRoutine;
    private Routine m_despawnRoutine;
    private AgentSpawner m_despawner;

    private void Reset() {
        TryGetComponent(out m_brain);
        TryGetComponent(out m_health);
    }

    private void Awake() {
        // The WaitForSeconds objects take the serialized durations here, so later changes to those
        // fields don't alter the routines' waits.
        m_spawnRoutine = new Routine(this, OnSpawnedRoutine, new WaitForSeconds(m_spawnDuration));
        m_despawnRoutine = new Routine(this, OnDespawningRoutine, new WaitForSeconds(m_despawnDuration));
    }

    public override void OnSpawning(AgentSpawner spawner) {
        m_brain.Events.GetEvent<AiStateEvent>().Raise(new AiStateEvent(AiStateEnum.Spawned, spawner.netIdentity));
        m_brain.enabled = false;
        foreach(var behaviour in m_active) 
            behaviour.enabled = false;
        foreach(var animator in m_animators) {
            animator.SetBool(AnimatorHash.Spawn, false);
            // Playing Despawn at normalized time 1 on layer 0 holds the fully despawned pose until
            // OnSpawned sets Spawn true.
            animator.Play(AnimatorHash.Despawn, 0, 1f);
        }
    }

    public override void OnSpawned(AgentSpawner spawner) {
        if(!m_health.IsDead) {
            foreach(var animator in m_animators)
                animator.SetBool(AnimatorHash.Spawn, true);
            m_spawnRoutine.Restart();
            // Looks within 10 units for the nearest NavMesh point passing the agent's filter; with
            // no agent or no hit, the agent stays where it spawned.
            if (m_agent != null && NavMesh.SamplePosition(m_agent.transform.position, out var hit, 10f, m_agent.GetFilter()))
                StartCoroutine(InterpolateToTarget(hit.position));
        }
    }

    private IEnumerator InterpolateToTarget(Vector3 targetPosition) {
        float time = 0f;
        while (time < m_spawnDuration) {
            // Speed is remaining distance over remaining time, so the agent converges on the
            // target by m_spawnDuration; 3 units left with 1.5 s remaining gives 2 units per
            // second.
            if (time > m_targetInterpolationDelay) {
                var delta = targetPosition - m_agent.transform.position;
                var distance = delta.magnitude;
                var remainingTime = m_spawnDuration - time;
                var speed = distance / remainingTime;
                m_agent.transform.position += delta.normalized * (speed * Time.deltaTime);
            }

            time += Time.deltaTime;
            yield return null;
        }
    }

    public override void OnDespawning(AgentSpawner spawner) {
        // Repeated calls while the routine runs neither restart the wait nor replace the stored
        // spawner.
        if(!m_despawnRoutine.IsRunning) {
            m_brain.enabled = false;
            foreach(var behaviour in m_active) 
                behaviour.enabled = false;
            // On an inactive object nothing is stored and the routine is not restarted, so Despawn
            // is not called from here.
            if (isActiveAndEnabled) {
                if(!m_health.IsDead) {
                    foreach(var animator in m_animators) 
                        animator.SetBool(AnimatorHash.Spawn, false);
                } 
                m_despawner = spawner;
                m_despawnRoutine.Restart();
            }
        }
    }

    private void OnSpawnedRoutine() {
        // An agent that died during the wait keeps its brain and behaviours disabled.
        if(!m_health.IsDead) {
            m_brain.enabled = true;
            foreach(var behaviour in m_active) 
                behaviour.enabled = true;
        }
    }
    
    private void OnDespawningRoutine() => m_despawner.Despawn(gameObject);
}
