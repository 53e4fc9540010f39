/*
 * Gives every listed renderer one of four materials chosen from both the module's target and
 * current state, so closed, closing, opening and opened phases look different. It refreshes on
 * enable and on each StateChanged event.
 */
using UnityEngine;

/// <summary>
/// Switches material for a target state of a packable module
/// </summary>
public class ModuleStateMaterials : MonoBehaviour
{
    [NotNull, SerializeField]
    private PackableModule m_module;

    [SerializeField]
    private Material m_closedMaterial;

    [SerializeField]
    private Material m_closingMaterial;

    [SerializeField]
    private Material m_openingMaterial;

    [SerializeField]
    private Material m_openedMaterial;

    [SerializeField, NotNull]
    private Renderer[] m_renderers = EmptyArray<Renderer>.Value;

    private PackableModuleStateChangedDelegate m_updateState;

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

    private void UpdateState(bool targetStateChanged)
    {
        // The chosen material depends on both states, so the flag is ignored.
        UpdateState();
    }

    private void SetMaterial(Material material)
    {
        foreach (var renderer in m_renderers)
        {
            renderer.material = material;
        }
    }

    private void UpdateState()
    {
        // A Closed target shows closing until the current state is also Closed; any other target
        // shows opening until the current state reaches StandBy or Running.
        if (m_module.TargetState == ModuleState.Closed)
        {
            SetMaterial(m_module.CurrentState == ModuleState.Closed ? m_closedMaterial : m_closingMaterial);
        }
        else
        {
            SetMaterial(m_module.CurrentState == ModuleState.StandBy || m_module.CurrentState == ModuleState.Running ? m_openedMaterial : m_openingMaterial);
        }
    }
}
