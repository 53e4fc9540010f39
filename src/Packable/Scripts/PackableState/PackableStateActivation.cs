/*
 * Turns a set of objects on or off depending on whether the packable's state is among the chosen
 * flags, using either the target state or the current state. While enabled it listens to
 * StateChanged, and it also refreshes once on enable so the objects match right away.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class PackableStateActivation : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    [FormerlySerializedAs("m_module")]
    private Packable m_packable;
    [SerializeField]
    [EnumFlag]
    private PackableState m_activeStates = PackableState.StandBy | PackableState.Running;
    [SerializeField]
    [Tooltip("When enabled: use target state.\r\nWhen disabled: use current state.")]
    private bool m_useTargetState;
    [NotNull]
    [SerializeField]
    private UnityEngine.Object[] m_objects = EmptyArray<UnityEngine.Object>.Value;

    private PackableStateChangedDelegate m_updateState;

    public Packable               Packable      => m_packable;
    public PackableState          States        { get => m_activeStates;     set => m_activeStates = value;       }
    public bool                   UseTargetState{ get => m_useTargetState;   set => m_useTargetState = value;     }
    /// <summary>
    /// The setter copies the incoming reader into a new array.
    /// </summary>
    public ArrayReader<Object>    Objects       { get => m_objects;          set => m_objects = value.ToArray();  }

    private void Reset()
    {
        TryGetComponent(out m_packable);
    }

    private void Awake()
    {
        // Cached once so the same delegate instance is both subscribed and unsubscribed.
        m_updateState = UpdateState;
    }

    private void OnEnable()
    {
        m_packable.StateChanged += m_updateState;
        UpdateState();
    }

    private void OnDisable()
    {
        m_packable.StateChanged -= m_updateState;
    }

    public void Init()
    {
        TryGetComponent(out m_packable);
    }

    private void UpdateState(bool targetStateChanged)
    {
        // Reacts only to the kind of change this component tracks: target-state changes when
        // m_useTargetState is set, and current-state changes otherwise.
        if (m_useTargetState == targetStateChanged) { UpdateState(); }
    }

    private void UpdateState()
    {
        var state = m_useTargetState ? m_packable.TargetState : m_packable.CurrentState;
        // Example: with flags StandBy|Running, a Running state shares a bit and activates the
        // objects, while Closed shares none and deactivates them.
        var active = m_packable != null && (m_activeStates & state) != 0;
        m_objects.SetActive(active);
    }
}
