/*
 * Abstract path of indexed QTransform points. Subclasses supply point access, control-point lookup
 * and interpolation by a normalized parameter t. GetDefaultControlPoints maps t to a segment and
 * its four surrounding point indices, wrapping them for closed paths and clamping them for open
 * ones. It returns the fraction of t inside that segment. DrawGizmos samples Interpolate to draw
 * the path in the editor.
 */
using UnityEngine;

public abstract class PathBase : MonoBehaviour
{
    [HideInInspector]
    [Range(0, 64)]
    public int DrawTessellation = 16;

    public abstract QTransform this[int index] { get; }

    public abstract int PointCount { get; }

    public abstract float GetControlPoints(float t, out int index0, out int index1, out int index2, out int index3);

    public abstract QTransform Interpolate(float t);

    public static float GetDefaultControlPoints(float t, int pointCount, bool isClosed, out int index0, out int index1, out int index2, out int index3)
    {
        if (isClosed)
        {
            // A closed path has as many segments as points. With 4 points and t = 0.6, 2.4 gives
            // segment 2, indices 1, 2, 3 and 0, and a returned fraction of 0.4.
            var segment = Mathf.FloorToInt(t * pointCount);
            index0 = MathUtil.Mod(segment - 1, pointCount);
            index1 = MathUtil.Mod(segment, pointCount);
            index2 = MathUtil.Mod(segment + 1, pointCount);
            index3 = MathUtil.Mod(segment + 2, pointCount);

            return t * pointCount - segment;
        }
        else
        {
            // An open path has one segment fewer than it has points. With 4 points and t = 1,
            // segment 3 clamps to indices 2, 3, 3 and 3 with a fraction of 0.
            var segment = Mathf.FloorToInt(t * (pointCount - 1));
            index0 = MathUtil.Clamp(segment - 1, 0, pointCount - 1);
            index1 = MathUtil.Clamp(segment, 0, pointCount - 1);
            index2 = MathUtil.Clamp(segment + 1, 0, pointCount - 1);
            index3 = MathUtil.Clamp(segment + 2, 0, pointCount - 1);

            return t * (pointCount - 1) - segment;
        }
    }

    #region Messages

    protected virtual void OnDrawGizmos()
    {
        DrawGizmos(Color.red, Color.yellow);
    }

    #endregion

    #region Members

    protected void DrawGizmos(Color primary, Color secondary)
    {
        // Paths with fewer than three points, or with no tessellation, draw nothing.
        if (DrawTessellation <= 0 || PointCount < 3)
            return;

        // Takes DrawTessellation samples per point and alternates the colour on each step. A short
        // line along each sample's up direction shows its orientation.
        var totalLength = DrawTessellation * PointCount;

        var prevPos = Interpolate(0).Position;

        for (var i = 1; i <= totalLength; ++i)
        {
            var t = i / (float)totalLength;
            var node = Interpolate(t);

            Gizmos.color = i % 2 == 0 ? primary : secondary;
            Gizmos.DrawLine(prevPos, node.Position);
            Gizmos.DrawLine(node.Position, node.Position + node.Orientation.GetUp() * 2);

            prevPos = node.Position;
        }
    }

    #endregion
}
