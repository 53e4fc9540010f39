/*
 * Switches a shader dust effect on just before a camera renders and off right after, but only for
 * cameras whose culling mask overlaps ActiveZones. As a result, the global shader values affect
 * only those cameras. Both the built-in Camera callbacks and the scriptable pipeline's
 * RenderPipelineManager events are hooked, and both route to the same pre and post handlers.
 * Subclasses decide in ApplyEffect which globals are written.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Base for Dust effect enabler
/// </summary>
[ExecuteInEditMode]
public abstract class DustEffect : MonoBehaviour
{
    #region Public Fields
    [Tooltip("Zones in which is the effect active")]
    #endregion

    #region Private Fields
    public LayerMask ActiveZones;

    /// <summary>
    /// These are assigned in Awake, and the same delegate instances are used for subscribing and
    /// unsubscribing.
    /// </summary>
    private Camera.CameraCallback m_preRender;
    private Camera.CameraCallback m_postRender;
    #endregion

    #region Main Methods
    protected abstract void ApplyEffect(bool enabled);

    void Awake()
    {
        m_preRender = OnCameraPreRender;
        m_postRender = OnCameraPostRender;
    }

    void OnEnable()
    {
        Camera.onPreRender += m_preRender;
        Camera.onPostRender += m_postRender;

        RenderPipelineManager.beginCameraRendering += OnBeginRender;
        RenderPipelineManager.endCameraRendering += OnEndRender;
    }

    void OnDisable()
    {
        RenderPipelineManager.beginCameraRendering -= OnBeginRender;
        RenderPipelineManager.endCameraRendering -= OnEndRender;

        Camera.onPreRender -= m_preRender;
        Camera.onPostRender -= m_postRender;
    }

    private void OnBeginRender(ScriptableRenderContext arg1, Camera cam)
    {
        OnCameraPreRender(cam);
    }

    private void OnEndRender(ScriptableRenderContext arg1, Camera cam)
    {
        OnCameraPostRender(cam);
    }

    private void OnCameraPreRender(Camera cam)
    {
        // This is a bitwise overlap test. A camera with no layer in ActiveZones leaves the globals
        // untouched.
        if ((cam.cullingMask & ActiveZones) != 0)
        {
            ApplyEffect(true);
        }
    }

    private void OnCameraPostRender(Camera cam)
    {
        if ((cam.cullingMask & ActiveZones) != 0)
        {
            ApplyEffect(false);
        }
    }
    #endregion
}
