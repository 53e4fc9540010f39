using System;
using UnityEngine;

/// <summary> Internal data used for tool camera undershoot effect.
/// Simple weighted spring is used to animate tools gradually returning from original position (weapon lag). </summary>
[Serializable]
public struct ToolSpringData {
  /// <summary> Spring data which produces nice effect in controlled FPS demo (pitch/yaw in rad). </summary>
  public static readonly ToolSpringData DefaultRotational = new ToolSpringData(
      Vector3.one, 10, 600, 29, 30
  );
  /// <summary> Spring data which produces nice effect in controlled FPS demo (pitch/yaw in m). </summary>
  public static readonly ToolSpringData DefaultPositional = new ToolSpringData(
      Vector3.one, 0.3f, 300, 30, 20000
  );

  /// <summary> Global scaling factor for each axis
  /// Scales amplitude, timing is preserved </summary>
  [Tooltip("Global scaling factor for each axis\r\nScales amplitude, timing is preserved")]
  public Vector3 Scaling; // 1, 1, 1 
                          /// <summary>Scale of the initial impulse, which causes tool to lag behind camera.</summary>
  [Tooltip("Scale of the initial impulse, which causes tool to lag behind camera.")]
  public float ImpulseScaling; // 10
                               /// <summary>Strength of the spring when returning camera back
                               /// High values result in quick return</summary>
  [Tooltip("Strength of the spring when returning camera back\r\nHigh values result in quick return")]
  public float SpringScaling;
                              /// <summary>Damping of the spring when returning camera back
                              /// High values result in smooth, but slow movement
                              /// Low values cause spring to overshoot</summary>
  [Tooltip("Damping of the spring when returning camera back\r\nHigh values result in smooth, but slow movement\r\nLow values cause spring to overshoot")]
  public float Damping;
                        /// <summary>Maximum angle/position the tool can move </summary>
  [Tooltip("Maximum angle/position the tool can move")]
  public float MaxDelta;
                         /// <summary>Initial impulse used to initialize the spring. </summary>
  [NonSerialized] public Vector3 Impulse;
  /// <summary>Current spring velocity. </summary>
  [NonSerialized] public Vector3 Velocity;
  /// <summary>Current spring position. This data is applied to <see cref="ToolCameraEffects"/>. </summary>
  [NonSerialized] public Vector3 Position;

  /// <summary> Create spring parameters with zero simulation state. </summary>
  public ToolSpringData(Vector3 scaling, float impulseScaling, float springScaling, float damping, float maxDelta) {
    Scaling = scaling;
    ImpulseScaling = impulseScaling;
    SpringScaling = springScaling;
    Damping = damping;
    MaxDelta = maxDelta;
    Impulse = Vector3.zero;
    Velocity = Vector3.zero;
    Position = Vector3.zero;
  }

  /// <summary> Adjusted spring position. </summary>
  public Vector3 Output => Vector3.Scale(Position, Scaling);

  /// <summary> Reset the state to run simulation. </summary>
  public void Reset() {
    Impulse = Vector3.zero;
    Velocity = Vector3.zero;
    Position = Vector3.zero;
  }

  /// <summary> Update tool camera effects as spring. </summary>
  public void Update(float deltaTime) {
    // Update spring velocity with impulse
    Velocity -= Impulse * ImpulseScaling;
    Impulse = Vector3.zero;
    // Apply spring and damping
    Velocity -= Position * SpringScaling * deltaTime;
    Velocity = Vector3.Lerp(Velocity, Vector3.zero, MathUtil.Damp(Damping, deltaTime));
    // Integrate and clamp position
    Position += Velocity * deltaTime;
    Position = Vector3.ClampMagnitude(Position, MaxDelta);
  }
}
