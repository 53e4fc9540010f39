/*
 * Creates agents inactive and hands spawn and despawn to their UndergroundTankSpawnBehavior. If
 * that component is missing, it toggles the agent's active state directly, destroys it when asked,
 * and logs a warning.
 */
using UnityEngine;

/// <summary> Spawner with spawn/dies/despawn animations
/// uses <see cref="UndergroundTankSpawnBehavior"/> that is required on the spawned <see cref="Agent"/> instance. </summary>
public class UndergroundTankSpawner : UnitSpawner {
  public override Agent Instantiate(Agent prefab, QTransform transform) {
    // The instance is created unparented and stays inactive until Spawn activates it.
    return prefab.InstantiateDisabled(transform.Position, transform.Orientation, (Transform)null);
  }

  public override void Spawn(Agent instance) {
    if (instance.TryGetComponent<UndergroundTankSpawnBehavior>(out var spawnBehavior))
      spawnBehavior.Spawn();
    else {
      instance.gameObject.SetActive(true);
      Debug.LogWarning("UndergroundTankSpawnBehavior not found");
    }
  }

  public override void Despawn(Agent instance, bool destroy) {
    if (instance.TryGetComponent<UndergroundTankSpawnBehavior>(out var spawnBehavior))
      spawnBehavior.Despawn(destroy);
    else {
      // Without the behavior, no animation plays and deactivation happens at once.
      instance.gameObject.SetActive(false);
      if (destroy)
        Object.Destroy(instance.gameObject);
      Debug.LogWarning("UndergroundTankSpawnBehavior not found");
    }
  }
}
