using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A controller for the canvas in the hud.
/// </summary>
[RequireComponent(typeof(Canvas))]
public class HudCanvas : MonoBehaviour
{
    [SerializeField, Tooltip("Apply HUD scaling from options")]
    private bool m_applyHudScaling = true;


    // State
    private Canvas m_canvas;
    private CanvasScaler m_scaler;


    /// <summary>
    /// Called when the component is being created.
    /// </summary>
    private void Awake()
    {
        m_canvas = GetComponent<Canvas>();
        m_scaler = GetComponent<CanvasScaler>();
    }

    /// <summary>
    /// Called every frame.
    /// </summary>
    private void Update()
    {
        // Update visibility
        bool visible = Options.Instance.ShowHUD && InputManager.ShowHud;
        if (m_canvas.enabled != visible)
            m_canvas.enabled = !m_canvas.enabled;

        // Update scale
        float newScale = GetHudScale();
        if (m_applyHudScaling && m_scaler != null && m_scaler.scaleFactor != newScale)
            m_scaler.scaleFactor = newScale;
    }

    /// <summary>
    /// Gets the hud's scale depending on option and resolution.
    /// </summary>
    private static float GetHudScale()
    {
        float hudScale = 1f;
        if (Screen.height > 1800)
        {
            hudScale = 2f;
        }
        else if (Screen.width <= 1024)
        {
            hudScale = 0.5f;
        }
        else if (Screen.width <= 1300)
        {
            hudScale = 0.6666667f;
        }
        else if (Screen.width <= 1600)
        {
            hudScale = 0.8f;
        }


        return Options.Instance.HudScale * hudScale;
    }
}
