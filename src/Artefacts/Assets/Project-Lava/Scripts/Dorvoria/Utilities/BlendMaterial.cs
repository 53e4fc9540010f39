/*
 * Writes m_blendAmount into each listed renderer's _BlendAmount shader property through one shared
 * MaterialPropertyBlock, also in edit mode. Values are reapplied on enable, on inspector edits and
 * on every OnAnimatorMove, so animated blend amounts reach the renderers; on disable each
 * renderer's property block is cleared.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BlendMaterial : MonoBehaviour
{
    [SerializeField]
    [Range(0, 1)]
    private float m_blendAmount = 0;
    [SerializeField]
    private Renderer[] m_renderers;

    private MaterialPropertyBlock m_block;

    private void OnEnable()
    {
        UpdateState();
    }

    private void OnDisable()
    {
        UpdateState();
    }

    private void OnValidate()
    {
        if (this.IsPersistent() == false) // This is necessary for saving effects into .asset file.
        {
            UpdateState();
        }
    }

    private void UpdateState()
    {
        var count = m_renderers != null ? m_renderers.Length : 0;
        if (m_block == null)
        {
            // Created on first use, since OnValidate, OnEnable and OnDisable can each be the first
            // caller.
            m_block = new MaterialPropertyBlock();
        }

        for (int i = 0; i < count; i++)
        {
            UpdateMaterial(m_renderers[i]);
        }
    }

    private void OnAnimatorMove()
    {
        UpdateState();
    }

    private void UpdateMaterial(Renderer renderer)
    {
        if (renderer != null)
        {
            if (!isActiveAndEnabled)
            {
                renderer.SetPropertyBlock(null);
                return;
            }

            // Reading the current block first keeps other properties already set on the renderer.
            renderer.GetPropertyBlock(m_block);
            m_block.SetFloat("_BlendAmount", m_blendAmount);
            renderer.SetPropertyBlock(m_block);
        }
    }
}
