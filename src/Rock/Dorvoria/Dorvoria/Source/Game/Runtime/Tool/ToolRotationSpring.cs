using UnityEngine;

/// <summary> Adds rotational spring lag effect to tools (relies on <see cref="Tool.User"/>). </summary>
public class ToolRotationSpring : MonoBehaviour {
  /// <summary> Tool instance with rotation spring function. </summary>
  [SerializeField, NotNull] Tool m_tool = default;
  /// <summary> Transform receiving output rotation. </summary>
  [SerializeField, NotNull, Tooltip("Object receiving rotation from spring")]
  Transform m_motionEffects = default;
  /// <summary> Global weight, use for blending. </summary>
  [SerializeField, Tooltip("Global weight, use for blending")] float m_weight = 1f;
  /// <summary> Spring state and calculation parameters. </summary>
  [SerializeField] ToolSpringData m_data = ToolSpringData.DefaultRotational;

  /// <summary> Rotation of input devices, Y is yaw rotation, X is inverted pitch rotation. </summary>
  [DisplayPlay(24, Tooltip = "Input rotation for spring")]
  public Vector3 InputRotation =>
      new Vector3(
          /* X pitch is not stored by rotation */ m_tool.User.LookAt.LookPivot.localRotation.eulerAngles.x,
          /* Full world yaw rotation of character */ m_tool.User.transform.rotation.eulerAngles.y,
          0 // Roll is not relevant, could introduce problems with extreme values like 90 deg pitch
      );

  /// <summary> Starting impulse after last frame. </summary>
  [DisplayPlay(30)] public Vector3 Impulse => m_data.Impulse;

  /// <summary> Rotation last frame, used to calculate input. </summary>
  Vector3 m_lastRotation = default;

  void OnEnable() {
    GetDelta(ref m_lastRotation);
    m_data.Reset();
  }

  void OnDisable() => m_motionEffects.localEulerAngles = Vector3.zero;

  void Update() {
    // Compute spring state
    m_data.Impulse += GetDelta(ref m_lastRotation);
    m_data.Update(Time.smoothDeltaTime);
    m_tool.User.Animators.SetFloat(AnimatorHash.YawSpeed, -m_data.Position.y);
    m_tool.User.Animators.SetFloat(AnimatorHash.PitchSpeed, m_data.Position.x);
    // Reset rotation
    m_motionEffects.localEulerAngles = Vector3.zero;
  }

  // Apply motion effects after animator update
  void LateUpdate() {
    m_motionEffects.localEulerAngles += m_data.Output * m_weight * DevSettings.Instance.ToolRotationSpring;
  }

  Vector3 GetDelta(ref Vector3 lastState) {
    Vector3 currentState = InputRotation;
    Vector3 delta = new Vector3(
        /* Euler angles provide wrong value, use delta function */ Mathf.DeltaAngle(lastState.x, currentState.x),
        /* DetlaAngle can be used to correct 360 deg changes */ Mathf.DeltaAngle(lastState.y, currentState.y),
        0 // No roll
    );
    // Store current rotation
    lastState = currentState;
    return delta;
  }

  #region Editor

  [Button(ButtonFlags.EditorOnly | ButtonFlags.PlaymodeOnly)]
  void MaxFpsReset() => Application.targetFrameRate = -1;
  [Button(ButtonFlags.EditorOnly | ButtonFlags.PlaymodeOnly)]
  void MaxFps5() => Application.targetFrameRate = 5;
  [Button(ButtonFlags.EditorOnly | ButtonFlags.PlaymodeOnly)]
  void MaxFps10() => Application.targetFrameRate = 10;
  [Button(ButtonFlags.EditorOnly | ButtonFlags.PlaymodeOnly)]
  void MaxFps20() => Application.targetFrameRate = 20;
  [Button(ButtonFlags.EditorOnly | ButtonFlags.PlaymodeOnly)]
  void MaxFps30() => Application.targetFrameRate = 30;
  [Button(ButtonFlags.EditorOnly | ButtonFlags.PlaymodeOnly)]
  void MaxFps60() => Application.targetFrameRate = 60;

  #endregion
}
