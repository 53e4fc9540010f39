using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Convenience class to set alpha hit test minimum threshold.
/// </summary>
public class ImageHitAlphaThreshold : MonoBehaviour
{
    [NotNull, SerializeField]
    private Image m_image;
    [SerializeField]
    private float m_alphaHitTestMinimumThreshold;

    private void Awake()
    {
        m_image.alphaHitTestMinimumThreshold = m_alphaHitTestMinimumThreshold;
    }

    private void Reset()
    {
        m_image = gameObject.TryGetComponentSafe<Image>();
    }
}
