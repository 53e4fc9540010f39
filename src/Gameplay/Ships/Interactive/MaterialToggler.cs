using UnityEngine;

/// <summary>
/// Base of components switching renderers between an active and an inactive material; the derived component decides
/// when (module or packable state) and calls <see cref="ToggleMaterials"/>.
/// </summary>
public abstract class MaterialToggler : MonoBehaviour
{
    [SerializeField]
    private TrainStateMaterial.Info[] m_renderers = EmptyArray<TrainStateMaterial.Info>.Value;

    protected virtual void Awake()
    {
        for (int i = 0; i < m_renderers.Length; i++)
        {
            if (m_renderers[i].InactiveMaterial == null && m_renderers[i].Renderer != null)
                m_renderers[i].InactiveMaterial = m_renderers[i].Renderer.material;
        }
    }

    protected abstract void OnEnable();

    protected abstract void OnDisable();

    protected void ToggleMaterials(bool active)
    {
        foreach (var info in m_renderers)
            info.SetActive(active);
    }
}
