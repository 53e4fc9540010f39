/*
 * Swaps materials through MaterialToggler, using the same rules as PackableStateActivation: the
 * materials count as on while the packable's tracked state, target or current, is among the chosen
 * flags. It subscribes to StateChanged while enabled.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class PackableStateMaterial : MaterialToggler
{
    [SerializeField]
    [EnumFlag]
    private PackableState m_activeStates = PackableState.StandBy | PackableState.Running;
    [NotNull]
    [SerializeField]
    [FormerlySerializedAs("m_module")]
    private Packable m_packable;
    [SerializeField]
    [Tooltip("When enabled: use target state.\r\nWhen disabled: use current state.")]
    private bool m_useTargetState;

    private PackableStateChangedDelegate m_updateState;

    private void Reset()
    {
        TryGetComponent(out m_packable);
    }

    protected override void Awake()
    {
        // The delegate is cached before base.Awake runs, so the same instance is later both added
        // and removed.
        m_updateState = UpdateState;
        base.Awake();
    }

    protected override void OnEnable()
    {
        m_packable.StateChanged += m_updateState;
        UpdateState();
    }

    protected override void OnDisable()
    {
        m_packable.StateChanged -= m_updateState;
    }

    private void UpdateState(bool targetStateChanged)
    {
        // Ignores changes of the state kind this component does not track.
        if (m_useTargetState == targetStateChanged) { UpdateState(); }
    }

    private void UpdateState()
    {
        var state = m_useTargetState ? m_packable.TargetState : m_packable.CurrentState;
        var active = m_packable != null && (m_activeStates & state) != 0;
        // Passes true when the state shares a bit with m_activeStates, and false otherwise.
        ToggleMaterials(active);
    }
}
