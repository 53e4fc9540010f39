using UnityEngine;

/// <summary> Behaviour for objects, which should be destroyed after some amount of time </summary>
public class AutoDestroy : MonoBehaviour {
  /// <summary> Time after object should be destroyed </summary>
  public float DestroyAfter = 5f;

  private void Start() {
    Destroy(gameObject, DestroyAfter);
  }
}
