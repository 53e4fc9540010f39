/*
 * Base for components whose state follows the island timeline. A subclass's SetCurves fills
 * m_curves and sets m_curveCount. CalculateResults evaluates those curves at a given time into
 * m_curveResults, and it may run on a job thread. Apply then reads CurveResults on the main
 * thread. Curves are rebuilt on Awake and OnValidate, so inspector edits to a subclass's curve
 * fields reach the curve list.
 */
using System;
using UnityEngine;


public abstract class IslandTimelineElement : MonoBehaviour
{
    protected AnimationCurve[] m_curves = EmptyArray<AnimationCurve>.Value;
    protected float[] m_curveResults = EmptyArray<float>.Value;
    /// <summary>
    /// Number of slots in use. The arrays can be longer after reuse, so Curves and CurveResults are
    /// cut to this count, not to the array length.
    /// </summary>
    protected int m_curveCount = 0;

    public ReadOnlySpan<AnimationCurve> Curves => new ReadOnlySpan<AnimationCurve>(m_curves, 0, m_curveCount);
    public Span<float> CurveResults => new Span<float>(m_curveResults, 0, m_curveCount);
    
    public abstract void Apply(float stateNormalizedTime, Span<float> curveResults);
    public abstract void SetCurves();
    
    protected virtual void OnValidate()
    {
        SetCurves();
    }

    protected virtual void Awake()
    {
        SetCurves();
    }

    /// <summary>
    /// Evaluates curve i into result i for every slot up to m_curveCount.
    /// </summary>
    public void CalculateResults(float stateNormalizedTime)
    {
        var curves = Curves;
        var results = CurveResults;
        for (int i = 0; i < curves.Length; i++)
        {
            // A null curve leaves its result at its last value, which is 0 in a new array.
            if (curves[i] != null)
            {
                results[i] = curves[i].Evaluate(stateNormalizedTime);
            }
        }
    }

    /// <summary>
    /// Same as the ICurveElement overload below, but takes each curve from the selector, so element
    /// types need not implement ICurveElement.
    /// </summary>
    protected void SetCurves<T>(ReadOnlySpan<T> data, Func<T, AnimationCurve> selector)
    {
        ArrayHelper.EnsureCapacity(ref m_curves, data.Length);
        ArrayHelper.EnsureCapacity(ref m_curveResults, data.Length);
        m_curveCount = data.Length;
        for (int i = 0; i < data.Length; i++)
        {
            m_curves[i] = selector(data[i]);
        }
    }
    
    protected void SetCurves<T>(ReadOnlySpan<T> data) where T : struct, ICurveElement
    {
        ArrayHelper.EnsureCapacity(ref m_curves, data.Length);
        ArrayHelper.EnsureCapacity(ref m_curveResults, data.Length);
        m_curveCount = data.Length;
        for (int i = 0; i < data.Length; i++)
        {
            m_curves[i] = data[i].Curve;
        }
    }

    protected void SetCurves<T>(T[] data) where T : struct, ICurveElement
    {
        SetCurves(new ReadOnlySpan<T>(data));
    }

    protected void SetCurves(AnimationCurve curve)
    {
        // Reallocates only when the arrays are too small; a longer array is kept and only its
        // first slot is used. The check reads only m_curves, so both arrays are replaced together
        // to keep their lengths matched.
        if (m_curves.Length < 1)
        {
            m_curves = new AnimationCurve[1];
            m_curveResults = new float[1];
        }

        m_curveCount = 1;
        m_curves[0] = curve;
    }

    protected void SetCurves(AnimationCurve curve0, AnimationCurve curve1)
    {
        if (m_curves.Length < 2)
        {
            m_curves = new AnimationCurve[2];
            m_curveResults = new float[2];
        }

        m_curveCount = 2;
        m_curves[0] = curve0;
        m_curves[1] = curve1;
    }

    protected void SetCurves(AnimationCurve curve0, AnimationCurve curve1, AnimationCurve curve2)
    {
        if (m_curves.Length < 3)
        {
            m_curves = new AnimationCurve[3];
            m_curveResults = new float[3];
        }

        m_curveCount = 3;
        m_curves[0] = curve0;
        m_curves[1] = curve1;
        m_curves[2] = curve2;
    }

    protected void SetCurves(AnimationCurve curve0, AnimationCurve curve1, AnimationCurve curve2, AnimationCurve curve3)
    {
        if (m_curves.Length < 4)
        {
            m_curves = new AnimationCurve[4];
            m_curveResults = new float[4];
        }

        m_curveCount = 4;
        m_curves[0] = curve0;
        m_curves[1] = curve1;
        m_curves[2] = curve2;
        m_curves[3] = curve3;
    }
}
