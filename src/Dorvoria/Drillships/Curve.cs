using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A path of lines and arcs grown both ways from an origin: prepended parts lie before it (NegativeLength),
/// added parts after it (PositiveLength). Distances run from the start of the path; past its ends it goes straight on.
/// </summary>
public class Curve
{
    private struct Segment
    {
        public Vector3 Position, Direction, Axis;
        public float Length, Radius;

        public Vector3 GetPoint(float s, out Vector3 dir)
        {
            if (Radius == 0)
            {
                dir = Direction;
                return Position + Direction * s;
            }
            var rotation = Quaternion.AngleAxis(s / Radius * Mathf.Rad2Deg, Axis);
            var center = Position + Radius * Vector3.Cross(Axis, Direction);
            dir = rotation * Direction;
            return center + rotation * (Position - center);
        }

        public float GetClosest(Vector3 point)
        {
            if (Radius == 0)
                return Mathf.Clamp(Vector3.Dot(point - Position, Direction), 0, Length);
            var center = Position + Radius * Vector3.Cross(Axis, Direction);
            var from = Vector3.ProjectOnPlane(Position - center, Axis);
            var to = Vector3.ProjectOnPlane(point - center, Axis);
            float angle = Vector3.SignedAngle(from, to, Axis) * Mathf.Deg2Rad * Mathf.Sign(Radius);
            if (angle < 0) angle += 2 * Mathf.PI;
            float s = angle * Mathf.Abs(Radius);
            return s <= Length ? s : (s - Length < 2 * Mathf.PI * Mathf.Abs(Radius) - s ? Length : 0);
        }
    }

    private readonly List<Segment> m_segments;
    private Vector3 m_startPosition, m_startDirection, m_endPosition, m_endDirection;

    public float NegativeLength { get; private set; }
    public float PositiveLength { get; private set; }
    public float Length => NegativeLength + PositiveLength;
    public Vector3 StartPosition => m_startPosition;
    public Vector3 StartDirection => m_startDirection;

    public Curve(int capacity)
    {
        m_segments = new List<Segment>(capacity);
        Clear(Vector3.zero, Vector3.forward);
    }

    public void Clear(Vector3 origin, Vector3 direction)
    {
        m_segments.Clear();
        m_startPosition = m_endPosition = origin;
        m_startDirection = m_endDirection = direction.normalized;
        NegativeLength = PositiveLength = 0;
    }

    public void AddLine(float length) => Add(length, 0, Vector3.up);
    public void PrependLine(float length) => Prepend(length, 0, Vector3.up);

    /// <summary> Adds an arc of the length turning around the axis (radius sign picks the side). </summary>
    public void AddArcRadius(float length, float radius, Vector3 axis) => Add(length, radius, axis.normalized);
    public void PrependArcRadius(float length, float radius, Vector3 axis) => Prepend(length, radius, axis.normalized);

    private void Add(float length, float radius, Vector3 axis)
    {
        var segment = new Segment { Position = m_endPosition, Direction = m_endDirection, Axis = axis, Length = length, Radius = radius };
        m_segments.Add(segment);
        m_endPosition = segment.GetPoint(length, out m_endDirection);
        PositiveLength += length;
    }

    private void Prepend(float length, float radius, Vector3 axis)
    {
        // grown backwards from the start, as Add grows forwards from the end
        var back = new Segment { Position = m_startPosition, Direction = -m_startDirection, Axis = axis, Radius = radius };
        var position = back.GetPoint(length, out var direction);
        m_segments.Insert(0, new Segment { Position = position, Direction = -direction, Axis = axis, Length = length, Radius = -radius });
        m_startPosition = position;
        m_startDirection = -direction;
        NegativeLength += length;
    }

    public Vector3 GetPoint(float distance) => GetPoint(ref distance, out _);

    /// <summary> Point and direction at the distance from the start. </summary>
    public Vector3 GetPoint(ref float distance, out Vector3 dir)
    {
        if (distance <= 0 || m_segments.Count == 0)
        {
            dir = m_startDirection;
            return m_startPosition + m_startDirection * distance;
        }

        float s = distance;
        foreach (var segment in m_segments)
        {
            if (s <= segment.Length)
                return segment.GetPoint(s, out dir);
            s -= segment.Length;
        }

        dir = m_endDirection;
        return m_endPosition + m_endDirection * s;
    }

    /// <summary> Point of the path closest to the position, and its distance from the start. </summary>
    public Vector3 GetClosestPoint(Vector3 position, out float distance)
    {
        distance = 0;
        var best = m_startPosition;
        float bestSq = float.MaxValue, offset = 0;
        foreach (var segment in m_segments)
        {
            float s = segment.GetClosest(position);
            var point = segment.GetPoint(s, out _);
            float sq = (point - position).sqrMagnitude;
            if (sq < bestSq)
            {
                bestSq = sq;
                best = point;
                distance = offset + s;
            }
            offset += segment.Length;
        }
        return best;
    }

    public readonly struct Tessellation
    {
        public readonly CurveLineEnumerator Segments;
        public Tessellation(Curve curve, float step) => Segments = new CurveLineEnumerator(curve, step);
    }

    /// <summary> The path as straight lines of at most the step length. </summary>
    public Tessellation Tessellate(float step = 5f) => new Tessellation(this, step);

    /// <summary>
    /// Places a straight line of the length with its start on the path at the distance and its end on the path further on;
    /// returns the distance of the end.
    /// </summary>
    public float PlaceLine(float startDistance, float lineLength, out Vector3 startPos, out Vector3 endPos)
    {
        startPos = GetPoint(startDistance);
        float low = startDistance, high = startDistance + lineLength;
        for (int i = 0; i < 16 && (GetPoint(high) - startPos).magnitude < lineLength; i++)
        {
            low = high;
            high += lineLength;
        }
        for (int i = 0; i < 24; i++)
        {
            float mid = (low + high) * 0.5f;
            if ((GetPoint(mid) - startPos).magnitude < lineLength)
                low = mid;
            else
                high = mid;
        }
        endPos = GetPoint(high);
        return high;
    }
}
