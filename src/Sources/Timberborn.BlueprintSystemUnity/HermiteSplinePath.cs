/*
 * Moves along a chain of child transforms on a Hermite spline and returns both a position and an
 * orientation for a path parameter t. GetControlPoints picks four consecutive children and
 * converts t to a local value within the middle segment.
 */
using UnityEngine;

public class HermiteSplinePath : PathChildObjects
{
    [Range(0.01f, 2f)]
    public float Tension = 0.72f;

    public override QTransform Interpolate(float t)
    {
        int index;
        int index2;
        int index3;
        int index4;
        // The second and third indices bound the segment; the outer two only shape its tangents.
        t = GetControlPoints(t, out index, out index2, out index3, out index4);
        Transform child = base.transform.GetChild(index2);
        Transform child2 = base.transform.GetChild(index3);
        Vector3 p = base.transform.GetChild(index).position;
        Vector3 a = child.position;
        Vector3 b = child2.position;
        Vector3 p2 = base.transform.GetChild(index4).position;
        // Blends the up vector between the two segment endpoints' rotations.
        Vector3 up = Quaternion.Slerp(child.rotation, child2.rotation, t).GetUp();
        Vector3 computedTangent;
        return new QTransform
        {
            Position = Spline.Hermite(t, ref p, ref a, ref b, ref p2, out computedTangent, Tension, Tension),
            Orientation = Quaternion.LookRotation(computedTangent, Vector3.Cross(Vector3.Cross(computedTangent, up), computedTangent))
        };
    }
}
