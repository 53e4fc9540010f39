using System;
using UnityEngine;

/// <summary>
/// Base of components switching renderers between an active and an inactive material; the derived component decides
/// when (module or packable state) and calls <see cref="ToggleMaterials"/>.
/// </summary>
public abstract class MaterialToggler : MonoBehaviour
{
    [Serializable]
    public struct Info
    {
        public Renderer Renderer;
        public Material ActiveMaterial;
        [Tooltip("When null, original material is used instead")]
        public Material InactiveMaterial;
    }

    [SerializeField]
    private Info[] m_renderers = EmptyArray<Info>.Value;

    protected virtual void Awake()
    {
        for (int i = 0; i < m_renderers.Length; i++)
        {
            if (m_renderers[i].InactiveMaterial == null && m_renderers[i].Renderer != null)
                m_renderers[i].InactiveMaterial = m_renderers[i].Renderer.sharedMaterial;
        }
    }

    protected abstract void OnEnable();

    protected abstract void OnDisable();

    protected void ToggleMaterials(bool active)
    {
        foreach (var info in m_renderers)
        {
            if (info.Renderer != null)
                info.Renderer.sharedMaterial = active ? info.ActiveMaterial : info.InactiveMaterial;
        }
    }
}
