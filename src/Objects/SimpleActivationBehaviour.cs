using UnityEngine;

/// <summary> Special behaviour, which can activate itself, when parent object is enabled </summary>
public class SimpleActivationBehaviour : ActivationBehaviour {
  private void OnEnable() {
    UpdateState(true);
  }

  private void OnDisable() {
    UpdateState(false);
  }
}
