/*
 * Enables a list of objects while the watched structure animation is in one chosen state and
 * disables them on any other state.
 */
using UnityEngine;

public class StructureStateActivation : MonoBehaviour
{
    [NotNull, SerializeField] private StructureAnimation m_structure;
    [SerializeField] private StructureState m_state;
    [SerializeField] private ObjectList m_objects = ObjectList.Empty;

    private System.Action<StructureState, double> m_handler;

    public StructureStateActivation()
    {
        // Caching the delegate lets OnEnable and OnDisable reuse one instance instead of creating
        // a new one on every call.
        m_handler = OnStateChanged;
    }

    private void Reset()
    {
        TryGetComponent(out m_structure);
    }

    private void OnEnable()
    {
        m_structure.StateChanged += m_handler;
    }

    private void OnDisable()
    {
        m_structure.StateChanged -= m_handler;
    }

    private void OnStateChanged(StructureState state, double a)
    {
        m_objects.Enable(state == m_state);
    }
}
