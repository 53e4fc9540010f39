/*
 * Moves along a smooth cubic Bezier curve through the positions of this object's children, in
 * child order, and can close the curve back to the first child. Control points are rebuilt from
 * the child positions when the component is enabled or edited in the inspector, or on the first
 * Interpolate call if none exist yet. Interpolate maps a 0–1 parameter onto one segment between
 * two children, evaluates position and tangent with Spline.Bezier, and blends the two end
 * children's rotations for the up vector.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BezierSplinePath : PathChildObjects
{
    private Vector3[] m_tmpPoints;

    private Vector3[] m_control1;

    private Vector3[] m_control2;

    private void OnEnable()
    {
        RecalculateControlPoints();
    }

    private void OnValidate()
    {
        RecalculateControlPoints();
    }

    /// <summary>
    /// For a closed path the child positions are written three times in a row, and Interpolate
    /// reads the control points of the middle copy, which has the same points before and after it
    /// as a wrapping ring would. For example, 4 children give 12 points, and segment 0 uses control
    /// index 4.
    /// </summary>
    private void RecalculateControlPoints()
    {
        // On first use the null arrays are replaced with empty ones, so EnsureCapacity and the
        // spline solver have arrays to grow.
        if (m_control1 == null)
        {
            m_tmpPoints = EmptyArray<Vector3>.Value;
            m_control1 = EmptyArray<Vector3>.Value;
            m_control2 = EmptyArray<Vector3>.Value;
        }
        int childCount = base.transform.childCount;
        int pointCount = (IsClosed ? (childCount * 3) : childCount);
        ArrayHelper.EnsureCapacity(ref m_tmpPoints, pointCount);
        for (int i = 0; i < childCount; i++)
        {
            m_tmpPoints[i] = base.transform.GetChild(i).position;
        }
        if (IsClosed)
        {
            System.Array.Copy(m_tmpPoints, 0, m_tmpPoints, childCount, childCount);
            System.Array.Copy(m_tmpPoints, 0, m_tmpPoints, childCount * 2, childCount);
        }
        Spline.CalculateControlPoints(m_tmpPoints, pointCount, ref m_control1, ref m_control2);
    }

    public override QTransform Interpolate(float t)
    {
        if (m_control1 == null)
        {
            RecalculateControlPoints();
        }
        int segmentCount = (IsClosed ? base.transform.childCount : (base.transform.childCount - 1));
        // For an open path with 4 children there are 3 segments: t = 0.5 gives 1.5, so segment 1
        // at local t 0.5, and t = 1 clamps to segment 2 with local t 1. For a closed path with 4
        // children there are 4 segments: t = 0.9 gives segment 3 at local t 0.6 and control index
        // 7, and its end child wraps to child 0.
        int segment = System.Math.Min(Mathf.FloorToInt(t * segmentCount), segmentCount - 1);
        t = t * segmentCount - segment;
        int controlIndex = (IsClosed ? (base.transform.childCount + segment) : segment);
        Transform a = base.transform.GetChild(segment);
        Transform b = base.transform.GetChild((segment + 1) % base.transform.childCount);
        Vector3 aPosition = a.position;
        Vector3 bPosition = b.position;
        // Forward follows the curve tangent. The double cross product below turns this blended up
        // into up minus its component along the tangent, scaled by the tangent's squared length,
        // so the two stay perpendicular.
        Vector3 up = Quaternion.Slerp(a.rotation, b.rotation, t).GetUp();
        Vector3 computedTangent;
        return new QTransform
        {
            Position = Spline.Bezier(t, ref aPosition, ref m_control1[controlIndex], ref m_control2[controlIndex], ref bPosition, out computedTangent),
            Orientation = Quaternion.LookRotation(computedTangent, Vector3.Cross(Vector3.Cross(computedTangent, up), computedTangent))
        };
    }

    protected override void OnDrawGizmos()
    {
        DrawGizmos(Color.magenta, Color.yellow);
    }
}
