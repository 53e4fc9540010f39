/*
 * Wraps a Curve built from path parameters and exposes it in train coordinates, where 0 is the
 * dive point and the curve's negative part lies before it. Each query shifts positions by the
 * curve's NegativeLength on the way in and back on the way out. The Transform overloads convert
 * between the train's local space and world space. Update rebuilds the curve in place, so every
 * derived position follows it.
 */
using UnityEngine;

public class TrainPath
{
	private TrainPathParameters m_parameters = TrainPathParameters.Default;
	/// <summary>
	/// Kept at no less than MinimumTrainLength; Update clamps any shorter length, including the 0
	/// passed by the default constructor.
	/// </summary>
	private float m_trainLength = TrainPathParameters.MinimumTrainLength;
	private Curve m_curve = new Curve(9);
	/// <summary>
	/// These minimums are read only when the curve is rebuilt, so a change takes effect on the next
	/// Update call.
	/// </summary>
	public float MinimumSurfaceLength;
	public float MinimumDepth;
	public float TrainLength
	{
		get
		{
			return m_trainLength;
		}
	}
	public float EffectiveDepth
	{
		get
		{
			// The larger of the two depths wins: a parameter depth of 10 with MinimumDepth 15
			// gives 15.
			return Mathf.Max(MinimumDepth, Parameters.Depth);
		}
	}
	public TrainPathParameters Parameters
	{
		get
		{
			return m_parameters;
		}
	}
	public Curve Curve
	{
		get
		{
			return m_curve;
		}
	}
	public float SurfaceLength
	{
		get
		{
			return m_parameters.GetSurfaceLength(m_trainLength, MinimumSurfaceLength);
		}
	}
	public float StartPosition
	{
		get
		{
			// Start sits one train length past the curve's negative end, so the whole train fits
			// on the curve: a NegativeLength of 120 and a length of 30 give -90.
			return -Curve.NegativeLength + TrainLength;
		}
	}
	public float SurfacePosition
	{
		get
		{
			// The surfacing point lies the surface length before the dive point, so a 40 m surface
			// section gives -40.
			return -SurfaceLength;
		}
	}
	public float DivePosition
	{
		get
		{
			return 0f;
		}
	}
	public float EndPosition
	{
		get
		{
			return Curve.PositiveLength;
		}
	}
	public TrainPath()
		: this(TrainPathParameters.Default, 0f)
	{
	}
	/// <param name="length">Length of the train in meters</param>
	public TrainPath(TrainPathParameters parameters, float length)
	{
		Update(parameters, length);
	}
	public Vector3 GetPoint(float trainPosition)
	{
		return Curve.GetPoint(trainPosition + Curve.NegativeLength);
	}
	public Vector3 GetPoint(float trainPosition, out Vector3 dir)
	{
		trainPosition += Curve.NegativeLength;
		return Curve.GetPoint(ref trainPosition, out dir);
	}
	public Vector3 GetPoint(float trainPosition, Transform trainTransform)
	{
		return trainTransform.TransformPoint(Curve.GetPoint(trainPosition + Curve.NegativeLength));
	}
	public Vector3 GetPoint(float trainPosition, Transform trainTransform, out Vector3 dir)
	{
		trainPosition += Curve.NegativeLength;
		Vector3 pos = Curve.GetPoint(ref trainPosition, out dir);
		pos = trainTransform.TransformPoint(pos);
		dir = trainTransform.TransformDirection(dir);
		return pos;
	}
	public Vector3 GetClosestPoint(Vector3 localPosition, out float trainPosition)
	{
		Vector3 curvePos = Curve.GetClosestPoint(localPosition, out trainPosition);
		// Converts the curve distance back to train coordinates.
		trainPosition = trainPosition - Curve.NegativeLength;
		return curvePos;
	}
	public Vector3 GetClosestPoint(Vector3 worldPosition, Transform trainTransform, out float trainPosition)
	{
		Vector3 localPosition = trainTransform.InverseTransformPoint(worldPosition);
		return trainTransform.TransformPoint(GetClosestPoint(localPosition, out trainPosition));
	}
	public float PlaceLine(float startDistance, float lineLength, out Vector3 startPos, out Vector3 endPos)
	{
		// The result is shifted back into train coordinates, just as the input was shifted into
		// curve distance.
		return Curve.PlaceLine(startDistance + Curve.NegativeLength, lineLength, out startPos, out endPos) - Curve.NegativeLength;
	}
	public float PlaceLine(float startDistance, float lineLength, Transform trainTransform, out Vector3 startPos, out Vector3 endPos)
	{
		float length = Curve.PlaceLine(startDistance + Curve.NegativeLength, lineLength, out startPos, out endPos);
		startPos = trainTransform.TransformPoint(startPos);
		endPos = trainTransform.TransformPoint(endPos);
		return length - Curve.NegativeLength;
	}
	public void Update(TrainPathParameters parameters)
	{
		m_parameters = parameters;
		m_parameters.SetupPath(m_curve, m_trainLength, MinimumSurfaceLength, MinimumDepth);
	}
	/// <summary>
	/// Clamps the length and then rebuilds; a length of 2 becomes 6.
	/// </summary>
	public void Update(TrainPathParameters parameters, float length)
	{
		m_trainLength = Mathf.Max(TrainPathParameters.MinimumTrainLength, length);
		Update(parameters);
	}
}
