/*
 * Pans and zooms a target RectTransform by changing its anchoredPosition and its uniform
 * localScale. Scale stays within the min and max. Position is limited so the scaled target can't
 * move past its parent by more than m_panBorder. Every public change ends in Clamp.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiPanAndZoomHelper : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private RectTransform   m_target;
    [SerializeField, Tooltip("How much to pan outside of target, negative values prevent panning close to target border")]
    private float           m_panBorder             = 10;
    [SerializeField]
    private float           m_minScale              = 1;
    [SerializeField]
    private float           m_maxScale              = 10;

    /// <summary>
    /// Reads only x; ChangeScale always writes the same value to all three axes.
    /// </summary>
    public float CurrentScale => m_target.localScale.x;

    public Vector2 ScreenPointToParent(Vector2 screenPoint, Camera currentCamera)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_target.parent as RectTransform, screenPoint, currentCamera, out var result);
        return result;
    }

    public void Pan(Vector2 panDelta)
    {
        m_target.anchoredPosition += panDelta;
        Clamp();
    }

    public void ZoomAroundCenter(float zoomMultiplier)
    {
        ChangeScale(zoomMultiplier);
        Clamp();
    }

    public void ZoomAroundPoint(float zoomMultiplier, Vector2 zoomPivot)
    {
        // Shifting so the pivot is the origin, scaling, then shifting back keeps the point under
        // the pivot fixed. Example: position (10,0), pivot (20,0), scale 1 to 2: (-10,0) becomes
        // (-20,0), then (0,0).
        m_target.anchoredPosition -= zoomPivot;
        ChangeScale(zoomMultiplier);
        m_target.anchoredPosition += zoomPivot;
        Clamp();
    }

    private void ChangeScale(float zoomMultiplier)
    {
        var t = CurrentScale;

        var s = MathUtil.Clamp(t * zoomMultiplier, m_minScale, m_maxScale);
        m_target.localScale = Vector3.one * s;
        // Scaling the position by the actual ratio keeps content under the parent origin in place.
        // When the scale is already at a limit the ratio is 1, so nothing moves.
        m_target.anchoredPosition *= s / t;
    }

    private void Clamp()
    {
        // Example: target width 200 at scale 2 is 400, parent width 300, so (400 - 300) / 2 + 10 =
        // 60 and x may range from -60 to 60. A negative result is raised to zero, which pins that
        // axis at 0.
        var panSum      = Vector2.Max(Vector2.zero, (m_target.rect.size * m_target.localScale.GetXY() - ((RectTransform)m_target.parent).rect.size) * 0.5f + Vector2.one * m_panBorder);
        m_target.anchoredPosition   = m_target.anchoredPosition.Clamp(-panSum, panSum);
    }
}
