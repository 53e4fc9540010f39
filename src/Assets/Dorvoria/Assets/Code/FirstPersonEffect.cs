/*
 * Draws a camera's enabled child renderers again into a command buffer after the GBuffer pass. It
 * first draws them with a depth-clearing material, then draws them with their own materials, and
 * sets a global vertical FOV value for the shaders. Child renderers are split into an enabled list
 * (active in hierarchy and enabled) and a disabled list. GatherRenderers rebuilds both lists when
 * children change, and Update rebuilds them when the split no longer holds or the FOV changed.
 * Each rebuild is followed by UpdateCommandBuffer, which records the buffer again from the enabled
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class FirstPersonEffect : MonoBehaviour
{
    public Camera Camera;
    public Material DepthClearMaterial;
    public float VerticalFOV = 77;

    List<Renderer> m_disabledRenderers = new List<Renderer>();
    List<Renderer> m_enabledRenderers = new List<Renderer>();
    CommandBuffer m_cmdBuffer;
    /// <summary>
    /// FOV value last written into the buffer; Update compares against it to decide when to record
    /// the buffer again.
    /// </summary>
    float m_bufferedFov;

    static int m_verticalFovParameter = Shader.PropertyToID("_VerticalFOV");

    /// <summary>Gets all renderers, which are enabled and drawn by this effect</summary>
    [DisplayPlay]
    public ListReader<Renderer> EnabledRenderers => m_enabledRenderers;

    /// <summary>Gets all renderers, which are disabled due to this effect</summary>
    [DisplayPlay]
    public ListReader<Renderer> DisabledRenderers => m_disabledRenderers;

    private void OnEnable()
    {
        // The buffer must exist before UpdateCommandBuffer runs, because that method returns early
        // while the buffer is null.
        m_cmdBuffer = new();
        Camera.AddCommandBuffer(CameraEvent.AfterGBuffer, m_cmdBuffer);
        GatherRenderers();
        UpdateCommandBuffer();
    }

    private void OnDisable()
    {
        if (Camera != null)
        {
            Camera.RemoveCommandBuffer(CameraEvent.AfterGBuffer, m_cmdBuffer);
        }
        if (m_cmdBuffer != null)
        {
            m_cmdBuffer.Dispose();
            m_cmdBuffer = null;
        }
    }

    void OnTransformChildrenChanged()
    {
        GatherRenderers();
        UpdateCommandBuffer();
    }

    private void Update()
    {
        if (!RenderersValid() || m_bufferedFov != VerticalFOV)
        {
            m_bufferedFov = VerticalFOV;
            // Every renderer returns to the disabled list and MoveEnabledRenderers sorts them
            // again; destroyed renderers compare equal to null and are dropped first.
            m_disabledRenderers.AddRange(m_enabledRenderers);
            m_disabledRenderers.RemoveAll(s => s == null); // in case this was called after disabling of object
            m_enabledRenderers.Clear();
            MoveEnabledRenderers();
            UpdateCommandBuffer();
        }
    }

    private void MoveEnabledRenderers()
    {
        // Iterating backwards keeps RemoveAt from shifting entries that have not been visited yet.
        for (int i = m_disabledRenderers.Count - 1; i >= 0; i--)
        {
            var renderer = m_disabledRenderers[i];
            if (renderer.gameObject.activeInHierarchy && renderer.enabled)
            {
                m_enabledRenderers.Add(renderer);
                m_disabledRenderers.RemoveAt(i);
            }
        }
    }

    bool RenderersValid()
    {
        foreach (var item in m_enabledRenderers)
        {
            if (item == null || !item.gameObject.activeInHierarchy || !item.enabled)
            {
                return false;
            }
        }
        foreach (var item in m_disabledRenderers)
        {
            // A renderer in the disabled list that has become active and enabled also breaks the
            // split and triggers a rebuild.
            if (item == null || item.gameObject.activeInHierarchy && item.enabled)
            {
                return false;
            }
        }
        return true;
    }

    void GatherRenderers()
    {
        // Fills the disabled list with every child renderer, inactive ones included, before the
        // enabled ones are moved out.
        GetComponentsInChildren(true, m_disabledRenderers);
        m_enabledRenderers.Clear();
        MoveEnabledRenderers();
    }

    void UpdateCommandBuffer()
    {
        if (m_cmdBuffer == null)
        {
            return;
        }
        m_cmdBuffer.Clear();
        m_cmdBuffer.SetGlobalFloat(m_verticalFovParameter, m_bufferedFov);
        foreach (var renderer in m_enabledRenderers)
        {
            for (int i = 0; i < renderer.materials.Length; i++)
            {
                // Only materials queued before AlphaTest get the depth-clear draw; alpha-tested
                // and later queues are skipped in this first pass.
                if (renderer.materials[i].renderQueue < (int)RenderQueue.AlphaTest)
                {
                    m_cmdBuffer.DrawRenderer(renderer, DepthClearMaterial, i);
                }
            }
        }
        foreach (var renderer in m_enabledRenderers)
        {
            for (int i = 0; i < renderer.materials.Length; i++)
            {
                var material = renderer.materials[i];
                // Draws with the material's DEFERRED pass when FindPass finds one, otherwise with
                // pass 0.
                var deferredPass = material.FindPass("DEFERRED");

                m_cmdBuffer.EnableShaderKeyword("LIGHTPROBE_SH");
                m_cmdBuffer.DrawRenderer(renderer, material, i, deferredPass != -1 ? deferredPass : 0);
            }
        }
    }
}
