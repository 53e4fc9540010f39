/*
 * Turns a set of objects on or off depending on whether a packable module's current or target
 * state is among the chosen flags. Enabling subscribes to the module's StateChanged event and
 * applies the state at once, and disabling unsubscribes.
 */
using UnityEngine;

/// <summary>
/// Activates and deactivates an object based on the current state of a packable module
/// </summary>
public class ModuleStateActivation : MonoBehaviour
{
    [NotNull, SerializeField]
    private PackableModule m_module;

    [SerializeField, EnumFlag]
    private ModuleState m_activeStates = ModuleState.StandBy | ModuleState.Running;

    [SerializeField, Tooltip("When enabled: use target state.\r\nWhen disabled: use current state.")]
    private bool m_useTargetState;

    [NotNull, SerializeField]
    private Object[] m_objects = EmptyArray<Object>.Value;

    /// <summary>
    /// Created once in Awake so the same instance is added in OnEnable and removed in OnDisable.
    /// </summary>
    private PackableModuleStateChangedDelegate m_updateState;

    /// <summary>
    /// Currently synchronized module
    /// </summary>
    public PackableModule Module => m_module;

    /// <summary>
    /// Module states required for activation
    /// </summary>
    public ModuleState States
    {
        get => m_activeStates;
        set => m_activeStates = value;
    }

    /// <summary>
    /// State to use: current or target
    /// </summary>
    public bool UseTargetState
    {
        get => m_useTargetState;
        set => m_useTargetState = value;
    }

    /// <summary>
    /// Objects to activate
    /// </summary>
    public ArrayReader<Object> Objects
    {
        get => m_objects;
        set => m_objects = value.ToArray();
    }

    private void Reset()
    {
        TryGetComponent(out m_module);
    }

    private void Awake()
    {
        m_updateState = new PackableModuleStateChangedDelegate(UpdateState);
    }

    private void OnEnable()
    {
        m_module.StateChanged += m_updateState;
        UpdateState();
    }

    private void OnDisable()
    {
        m_module.StateChanged -= m_updateState;
    }

    /// <summary>
    /// Runtime counterpart of Reset: picks the module from the same GameObject.
    /// </summary>
    public void Init()
    {
        TryGetComponent(out m_module);
    }

    private void UpdateState(bool targetStateChanged)
    {
        // The event's flag tells which state changed, and only the one this component reads
        // triggers a refresh; e.g. with m_useTargetState false, a target-only change is ignored.
        if (m_useTargetState == targetStateChanged)
        {
            UpdateState();
        }
    }

    private void UpdateState()
    {
        var state = m_useTargetState ? m_module.TargetState : m_module.CurrentState;
        // Any overlapping flag activates, e.g. mask StandBy | Running with state Running gives
        // true, and with Closed gives false.
        var activate = m_module != null && (m_activeStates & state) != 0;
        foreach (var o in m_objects)
        {
            o.SetActive(activate);
        }
    }
}
