/*
 * Sets one of four materials on every listed renderer, chosen from the packable's target and
 * current states. It refreshes on enable and on every state change.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class PackableStateMaterials : MonoBehaviour
{
    [SerializeField]
    private Renderer[] m_renderers = EmptyArray<Renderer>.Value;
    [NotNull]
    [SerializeField]
    [FormerlySerializedAs("m_module")]
    private Packable m_packable;
    [SerializeField]
    private Material m_closedMaterial;
    [SerializeField]
    private Material m_closingMaterial;
    [SerializeField]
    private Material m_openingMaterial;
    [SerializeField]
    private Material m_openedMaterial;

    private PackableStateChangedDelegate m_updateState;

    private void Reset()
    {
        TryGetComponent(out m_packable);
    }

    private void Awake()
    {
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

    private void UpdateState(bool targetStateChanged)
    {
        // Both target and current changes matter here, so neither kind is filtered out.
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
        // Example: target Closed with current Opening gives the closing material, while target
        // StandBy with current Running gives the opened material. Any other current state under a
        // non-Closed target gives the opening material.
        if (m_packable.TargetState == PackableState.Closed)
        {
            SetMaterial(m_packable.CurrentState == PackableState.Closed ? m_closedMaterial : m_closingMaterial);
        }
        else
        {
            SetMaterial(m_packable.CurrentState == PackableState.StandBy || m_packable.CurrentState == PackableState.Running ? m_openedMaterial : m_openingMaterial);
        }
    }
}
