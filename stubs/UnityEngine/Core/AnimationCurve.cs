// Stand-in for the Unity engine (UnityEngine.AnimationCurve, Keyframe, WrapMode): curves evaluated as Unity does
// (cubic Hermite between keys with their tangents, clamped or wrapped outside them).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's WrapMode also has Default, Once and ClampForever, which are missing here, and
    /// Evaluate treats any mode other than Loop and PingPong as Clamp.
    /// </summary>
    public enum WrapMode { Loop = 2, PingPong = 4, Clamp = 1 }

    [Serializable]
    public struct Keyframe
    {
        /// <summary>
        /// Unity's Keyframe also carries in and out weights and a weighted mode, which this one
        /// lacks, so every segment is evaluated as the unweighted Hermite curve in Evaluate.
        /// </summary>
        [SerializeField] private float m_Time, m_Value, m_InTangent, m_OutTangent;
        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; }
        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Curve;
        [SerializeField] private WrapMode m_PreInfinity = WrapMode.Clamp, m_PostInfinity = WrapMode.Clamp;

        public AnimationCurve() { m_Curve = new Keyframe[0]; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys { get => (Keyframe[])m_Curve.Clone(); set { m_Curve = (Keyframe[])(value ?? new Keyframe[0]).Clone(); Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time)); } }
        public Keyframe this[int index] => m_Curve[index];
        public int length => m_Curve.Length;
        public WrapMode preWrapMode { get => m_PreInfinity; set => m_PreInfinity = value; }
        public WrapMode postWrapMode { get => m_PostInfinity; set => m_PostInfinity = value; }

        public float Evaluate(float time)
        {
            int n = m_Curve.Length;
            if (n == 0) return 0;
            if (n == 1) return m_Curve[0].value;
            float start = m_Curve[0].time, end = m_Curve[n - 1].time, span = end - start;
            if (time < start || time > end)
            {
                var mode = time < start ? m_PreInfinity : m_PostInfinity;
                if (mode == WrapMode.Loop && span > 0) time = start + Mathf.Repeat(time - start, span);
                else if (mode == WrapMode.PingPong && span > 0) time = start + Mathf.PingPong(time - start, span);
                else return time < start ? m_Curve[0].value : m_Curve[n - 1].value;
            }
            int i = 0;
            while (i < n - 2 && time > m_Curve[i + 1].time) i++;
            var a = m_Curve[i]; var b = m_Curve[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * a.outTangent * dt + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * b.inTangent * dt;
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            timeStart == timeEnd ? new AnimationCurve(new Keyframe(timeStart, valueStart)) : new AnimationCurve(new Keyframe(timeStart, valueStart, 0, 0), new Keyframe(timeEnd, valueEnd, 0, 0));
    }
}
