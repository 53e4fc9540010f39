/*
 * Points a HUD arrow from the centre of its element's parent rectangle toward the element, and can
 * move it onto the bounds of another rect in that direction. Update works out the direction every
 * frame and passes it to SetRotation, which the Preview slider in the inspector also drives.
 */
using Rock.Unity;
using UnityEngine;

public class HudMarkerArrow : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private RectTransform m_element;

    [SerializeField]
    private RectTransform m_rotateAround;

    [Slider(0, 359.9f)]
    private float Preview
    {
        get => Mathf.Clamp(MathUtil.Wrap(Vector2.SignedAngle(this.transform.localRotation.GetUp(), Vector2.up), 0f, 360f), 0f, 359.9f);
        set => SetRotation(Quaternion.Euler(0f, 0f, -value) * (Vector3)Vector2.up);
    }

    private void Update()
    {
        Transform parent = m_element.parent;
        Vector2 elementPosition = parent.InverseTransformPoint(m_element.position).GetXY();
        var pivot = parent.TryGetComponentSafe(out RectTransform parentRect) ? parentRect.rect.center : Vector2.zero;
        Vector2 forward = elementPosition - pivot;
        SetRotation(forward);
    }

    private void SetRotation(Vector2 up)
    {
        transform.localRotation = Quaternion.LookRotation(Vector3.forward, up);

        if (m_rotateAround != null)
        {
            Bounds bounds = m_rotateAround.GetLocalBounds();
            // The extents are scaled axis by axis by the unit direction. For example, extents (50,
            // 30) with up (0.6, 0.8) give an offset of (30, 24) from the bounds centre, in
            // m_rotateAround's local space.
            Vector3 frontTopWorldspace = bounds.center + Vector3.Scale(bounds.extents, up.normalized);
            transform.position = m_rotateAround.TransformPoint(frontTopWorldspace);
        }
    }
}
