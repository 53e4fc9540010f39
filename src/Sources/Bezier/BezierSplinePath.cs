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

    private void RecalculateControlPoints()
    {
        if (m_control1 == null)
        {
            m_tmpPoints = EmptyArray<Vector3>.Value;
            m_control1 = EmptyArray<Vector3>.Value;
            m_control2 = EmptyArray<Vector3>.Value;
        }
        int num = base.transform.childCount;
        int num2 = (IsClosed ? (num * 3) : num);
        ArrayHelper.EnsureCapacity(ref m_tmpPoints, num2);
        for (int i = 0; i < num; i++)
        {
            m_tmpPoints[i] = base.transform.GetChild(i).position;
        }
        if (IsClosed)
        {
            System.Array.Copy(m_tmpPoints, 0, m_tmpPoints, num, num);
            System.Array.Copy(m_tmpPoints, 0, m_tmpPoints, num * 2, num);
        }
        Spline.CalculateControlPoints(m_tmpPoints, num2, ref m_control1, ref m_control2);
    }

    public override QTransform Interpolate(float t)
    {
        if (m_control1 == null)
        {
            RecalculateControlPoints();
        }
        int num = (IsClosed ? base.transform.childCount : (base.transform.childCount - 1));
        int num2 = System.Math.Min(Mathf.FloorToInt(t * (float)num), num - 1);
        t = t * (float)num - (float)num2;
        int num3 = (IsClosed ? (base.transform.childCount + num2) : num2);
        Transform a = base.transform.GetChild(num2);
        Transform b = base.transform.GetChild((num2 + 1) % base.transform.childCount);
        Vector3 a2 = a.position;
        Vector3 b2 = b.position;
        Vector3 up = Quaternion.Slerp(a.rotation, b.rotation, t).GetUp();
        Vector3 computedTangent;
        return new QTransform
        {
            Position = Spline.Bezier(t, ref a2, ref m_control1[num3], ref m_control2[num3], ref b2, out computedTangent),
            Orientation = Quaternion.LookRotation(computedTangent, Vector3.Cross(Vector3.Cross(computedTangent, up), computedTangent))
        };
    }

    protected override void OnDrawGizmos()
    {
        DrawGizmos(Color.magenta, Color.yellow);
    }
}
