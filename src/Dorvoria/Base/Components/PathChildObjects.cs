/*
 * Path whose points are this transform's children in hierarchy order, each converted to a
 * QTransform. Its control points come from the shared wrap-or-clamp lookup, chosen by IsClosed.
 */
using UnityEngine;

public abstract class PathChildObjects : PathBase
{
    public bool IsClosed = true;

    [Tooltip("Fixed height above other objects")]
    [HideInInspector]
    public float FixedHeight = 2f;

    public override QTransform this[int index] => (QTransform)transform.GetChild(index);

    public override int PointCount => transform.childCount;

    public override float GetControlPoints(float t, out int index0, out int index1, out int index2, out int index3)
    {
        return GetDefaultControlPoints(t, transform.childCount, IsClosed, out index0, out index1, out index2, out index3);
    }
}
