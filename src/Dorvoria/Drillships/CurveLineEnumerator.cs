using UnityEngine;

/// <summary> Walks a <see cref="Curve"/> from its start in straight lines of at most the step length. </summary>
public struct CurveLineEnumerator
{
    public struct Line
    {
        public Vector3 Start, End;
    }

    private readonly Curve m_curve;
    private readonly float m_step;
    private float m_next;

    /// <summary> Distance along the curve of the start of the current line. </summary>
    public float Distance { get; private set; }
    public Line Current { get; private set; }

    public CurveLineEnumerator(Curve curve, float step)
    {
        m_curve = curve;
        m_step = step;
        m_next = 0;
        Distance = 0;
        Current = default;
    }

    public bool MoveNext()
    {
        if (m_next >= m_curve.Length)
            return false;
        Distance = m_next;
        m_next = Mathf.Min(m_next + m_step, m_curve.Length);
        Current = new Line { Start = m_curve.GetPoint(Distance), End = m_curve.GetPoint(m_next) };
        return true;
    }

    public CurveLineEnumerator GetEnumerator() => this;
}
