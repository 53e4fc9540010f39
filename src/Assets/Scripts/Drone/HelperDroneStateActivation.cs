/*
 * Drives an ActivationBehaviour from a drone's current state. It is active when the mask bit for
 * that state is set, and it is re-applied on every state change and on enable.
 */
using UnityEngine;

public class HelperDroneStateActivation : ActivationBehaviour {
    [NotNull, SerializeField]
    private HelperDrone m_drone;
    [SerializeField, EnumMask(typeof(HelperDroneState))]
    private uint m_stateMask;

    [Display(19)]
    public bool IsActive => ((1u << (byte)m_drone.CurrentState) & m_stateMask) != 0;

    private System.Action m_stateChanged;

    public HelperDroneStateActivation() {
        // The delegate is created once in the constructor, so the same instance is added and
        // removed.
        m_stateChanged = OnStateChanged;
    }

    private void Reset() {
        gameObject.TryGetComponentInParent<HelperDrone>(out m_drone);
    }

    private void OnEnable() {
        m_drone.StateChanged += m_stateChanged;
        // Applies the current state at once so the activation is correct before any change event
        // arrives.
        OnStateChanged();
    }

    private void OnDisable() {
        m_drone.StateChanged -= m_stateChanged;
    }

    private void OnStateChanged() {
        UpdateState(IsActive);
    }
}
