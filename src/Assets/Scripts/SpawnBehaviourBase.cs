/*
 * Abstract component hooks that receive an AgentSpawner at the spawning, spawned and despawning
 * stages.
 */
using UnityEngine;

public abstract class SpawnBehaviourBase : MonoBehaviour {
    public abstract void OnSpawning(AgentSpawner spawner);
    public abstract void OnSpawned(AgentSpawner spawner);
    public abstract void OnDespawning(AgentSpawner spawner);
}
