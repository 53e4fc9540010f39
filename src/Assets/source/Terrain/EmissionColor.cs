/*
 * Applies one emission color to the listed renderers through a MaterialPropertyBlock instead of
 * editing their materials, in the editor as well as at runtime. Enabling pushes the block, and
 * disabling clears it with null. OnValidate rebuilds the color and re-pushes it while the
 * component is active.
 */
using UnityEngine;

/// <summary>
/// Change emission color in the editor
/// </summary>
[ExecuteAlways]
public class EmissionColor : MonoBehaviour
{
    #region Private Fields
    [NotNull]
    [SerializeField]
    private Renderer[] m_renderers = EmptyArray<Renderer>.Value;
    [SerializeField]
    [ColorUsage(false, true)]
    private Color m_emissionColor = Color.black;
    #endregion

    #region Private Fields
    private MaterialPropertyBlock m_block;
    #endregion

    #region Main Methods
    void Awake()
    {
        UpdateColor();
    }

    void OnValidate()
    {
        UpdateColor();

        if (isActiveAndEnabled)
            OnEnable();
    }

    void OnEnable()
    {
        // OnValidate calls this again after UpdateColor so that the renderers receive the new
        // color.
        foreach (var renderer in m_renderers)
            renderer.SetPropertyBlock(m_block);
    }

    void OnDisable()
    {
        foreach (var renderer in m_renderers)
            renderer.SetPropertyBlock(null);
    }

    public void UpdateColor()
    {
        // The block is created on first use, so whichever of Awake or OnValidate runs first has
        // one to write.
        if (m_block == null)
            m_block = new MaterialPropertyBlock();

        m_block.SetColor("_EmissionColor", m_emissionColor);
    }

    #endregion
}
