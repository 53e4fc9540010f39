using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component that applies a different color based on an event. Use color mask for more flexibility.
/// </summary>
[ExecuteAlways]
public class ImageColor : MonoBehaviour
{
    [NotNull, SerializeField]
    private Image m_image;

    [SerializeField]
    private Color m_color = Color.white;


    private Color m_originalColor;


    private void Reset()
    {
        TryGetComponent(out m_image);
    }

    private void Awake()
    {
        m_originalColor = m_image.color;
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
        m_image.color = enabled ? m_color : m_originalColor;
    }
}
