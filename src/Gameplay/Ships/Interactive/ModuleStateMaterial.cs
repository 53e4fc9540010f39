/*
 * Switches materials through the base toggler depending on whether a packable module's current or
 * target state is among the chosen flags. It refreshes on enable and on each matching StateChanged
 * event.
 */
using UnityEngine;

/// <summary>
/// Toggles the applied material based on the current state of a packable module
/// </summary>
public class ModuleStateMaterial : MaterialToggler
{
    [NotNull, SerializeField]
    private PackableModule m_module;

    [SerializeField, EnumFlag]
    private ModuleState m_activeStates = ModuleState.StandBy | ModuleState.Running;

    [SerializeField, Tooltip("When enabled: use target state.\r\nWhen disabled: use current state.")]
    private bool m_useTargetState;

    private PackableModuleStateChangedDelegate m_updateState;

    private void Reset()
    {
        TryGetComponent(out m_module);
    }

    protected override void Awake()
    {
        // The handler delegate is built before the base Awake runs, and the same instance is later
        // subscribed and unsubscribed.
        m_updateState = new PackableModuleStateChangedDelegate(UpdateState);
        base.Awake();
    }

    protected override void OnEnable()
    {
        m_module.StateChanged += m_updateState;
        UpdateState();
    }

    protected override void OnDisable()
    {
        m_module.StateChanged -= m_updateState;
    }

    private void UpdateState(bool targetStateChanged)
    {
        // Refreshes only when the changed state is the one this component reads.
        if (m_useTargetState == targetStateChanged)
        {
            UpdateState();
        }
    }

    private void UpdateState()
    {
        var state = m_useTargetState ? m_module.TargetState : m_module.CurrentState;
        var activate = m_module != null && (m_activeStates & state) != 0;
        ToggleMaterials(activate);
    }
}
