/*
 * Abstract network behaviour that creates, spawns and despawns Agent instances.
 */
using UnityEngine.Networking;

public abstract class UnitSpawner : NetworkBehaviour
{
    public abstract Agent Instantiate(Agent prefab, QTransform transform);

    public abstract void Spawn(Agent instance);

    public abstract void Despawn(Agent instance, bool destroy);
}
