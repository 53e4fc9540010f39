using UnityEngine;

/// <summary>
/// Apply sprite renderer color when activated.
/// </summary>
[ExecuteInEditMode]
public class SpriteColorizer : MonoBehaviour
{
    public SpriteRenderer SpriteRenderer;
    public Color Color = Color.white;

    private Color m_originalColor = Color.white;
    
    private void Awake()
    {
        m_originalColor = SpriteRenderer != null ? SpriteRenderer.color : Color.white;
    }

    private void OnEnable()
    {
        RefreshColor(true);
    }

    private void OnDisable()
    {
        RefreshColor(false);
    }

    public void RefreshColor(bool enabled)
    {
        if (SpriteRenderer != null)
        {
            SpriteRenderer.color = enabled ? Color : m_originalColor;
        }
    }
}
