using UnityEngine;

/// <summary> Behaviour, which can spawn an object, when enabled </summary>
public class Spawner : MonoBehaviour {
  /// <summary> Prefab to spawn </summary>
  [Tooltip("Prefab to spawn")]
  public GameObject SpawnPrefab;

  /// <summary> Where to spawn prefab, null to spawn on self </summary>
  [Tooltip("Where to spawn prefab, null to spawn on self")]
  public Transform SpawnTransform;

  /// <summary> Perform action only once </summary>
  [Tooltip("Perform action only once")]
  public bool Once = true;

  /// <summary> Use transform rotation </summary>
  [Tooltip("Use transform rotation")]
  public bool UseRotation = true;

  private void OnEnable() {
    Spawn();
  }

  /// <summary> Spawn an instance of prefab </summary>
  public void Spawn() {
    if (SpawnPrefab != null) {
      var spawnPoint = SpawnTransform != null ? SpawnTransform : transform;
      Instantiate(SpawnPrefab, spawnPoint.position, UseRotation ? spawnPoint.rotation : Quaternion.identity);
    }

    if (Once) {
      SpawnPrefab = null;
      SpawnTransform = null;
    }
  }
}
