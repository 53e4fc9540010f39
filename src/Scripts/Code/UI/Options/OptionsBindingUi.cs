using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// UI entry point for all binding based actions.
/// </summary>
public class OptionsBindingUi : MonoBehaviour {
    [NotNull, SerializeField] InputGroupDefinition[] m_inputGroups = EmptyArray<InputGroupDefinition>.Value;
    [SerializeField] ItemCollection<InputGroupDefinition> m_groups = default;
    
    public ArrayReader<InputGroupDefinition> Groups => m_inputGroups;

    void OnEnable() {
        m_groups.SetData(m_inputGroups.GetArrayEnumerator());
    }
}
