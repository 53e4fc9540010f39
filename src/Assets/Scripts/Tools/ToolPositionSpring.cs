/*
 * Moves a motion-effects transform with a spring driven by the tool user's movement input. Each
 * Update adds the input to the spring's impulse, steps the spring and zeroes the local position.
 * LateUpdate then adds the spring output, scaled by the weight and a global dev setting. The
 * offset therefore never builds up across frames, and disabling the component clears it.
 */
using UnityEngine;

/// <summary>Spring for main tool position.</summary>
public class ToolPositionSpring : MonoBehaviour {
    [NotNull]
    [SerializeField]
    private Tool m_tool;
    
    [NotNull]
    [SerializeField]
    [Tooltip("Object receiving position from spring")]
    private Transform m_motionEffects;
    
    [SerializeField]
    [Tooltip("Global weight, use for blending")]
    private float m_weight = 1f;

    [SerializeField] 
    private ToolSpringData m_data = ToolSpringData.DefaultPositional;
    
    private CharacterActuator m_actuator;
    
    /// <summary>
    /// Without an actuator the input is zero, so the spring only settles.
    /// </summary>
    [DisplayPlay]
    private Vector3 Input => m_actuator != null ? GetDelta() : Vector3.zero;
    
    [DisplayPlay]
    private Vector3 Impulse => m_data.Impulse;
    
    [DisplayPlay]
    private Vector3 Velocity => m_data.Velocity;
    
    [DisplayPlay]
    private Vector3 Position=> m_data.Position;

    private void OnEnable() {
        // The actuator is looked up once per enable, and the spring state is reset so old motion
        // does not carry over.
        m_tool.User.TryGetComponent(out m_actuator);
        m_data.Reset();
    }

    private void OnDisable() => m_motionEffects.localPosition = Vector3.zero;

    private void Update() {
        m_data.Impulse += Input;
        m_data.Update(Time.smoothDeltaTime);
        m_motionEffects.localPosition = Vector3.zero;
    }

    private void LateUpdate() => m_motionEffects.localPosition += m_data.Output * m_weight * DevSettings.Instance.ToolMovementSpring;

    /// <summary>
    /// The 2D movement velocity is laid on the horizontal plane: (1, 2) becomes (1, 0, 2).
    /// </summary>
    private Vector3 GetDelta() {
        Vector3 delta;
        delta.x = m_actuator.LastInputs.Velocity.x;
        delta.y = 0f;
        delta.z = m_actuator.LastInputs.Velocity.y;
        return delta;
    }
}
