/*
 * Builds a symmetric train path on a Curve. The middle is a surface arc sized to hold the train.
 * Each end then adds a dig arc downward, a straight run underground, an arc back to level, and a
 * straight stretch as long as the train. The serialized fields are inspector values, and Radius
 * turns the wagon-to-wagon Angle into the surface arc's radius.
 */
using System;

using UnityEngine;

[Serializable]
public struct TrainPathParameters
{
	public static readonly float MinimumTrainLength = 6f;
	public static readonly float StandardWagonLength = 26.627f;
	public static readonly TrainPathParameters Default = new TrainPathParameters(-45f, 32f, 34f, 10f, 0f, 0f);
	[Tooltip("The angle which is between two standard wagons (26.627m long)")]
	[Range(-45f, 45f)]
	public float Angle;
	[Tooltip("The angle under which train goes underground")]
	[Range(10f, 89f)]
	public float DigAngle;
	[Tooltip("The radius of transition curve to underground")]
	[Range(1f, 100f)]
	public float DigRadius;
	[Tooltip("The depth to go underground (relative to bottom of the train)")]
	[Range(1f, 100f)]
	public float Depth;
	[Tooltip("Extra length of the path on surface")]
	public float ExtraLength;
	[Tooltip("Extra straight length at the beginning of the curve, makes surfacing longer")]
	public float ExtraStartingLength;
	public float Radius
	{
		get
		{
			return GetRadius(Angle, StandardWagonLength);
		}
	}
	public TrainPathParameters(float angle, float digAngle, float digRadius, float depth, float extraLength, float extraStartingLength = 0f)
	{
		this.Angle = angle;
		this.DigAngle = digAngle;
		this.DigRadius = digRadius;
		this.Depth = depth;
		this.ExtraLength = extraLength;
		this.ExtraStartingLength = extraStartingLength;
	}
	public float GetSurfaceLength(float trainLength, float minimumSurfaceLength = 0f)
	{
		// The 0.01 margin keeps the surface arc slightly longer than the train plus extra length,
		// unless the minimum surface length is larger.
		return Mathf.Max(trainLength + this.ExtraLength + 0.01f, minimumSurfaceLength);
	}
	public void SetupPath(Curve curve, float trainLength, float minimumSurfaceLength = 0f, float minimumDepth = 0f)
	{
		// Prepend calls grow the path backward from its start and Add calls grow it forward from
		// its end, so the steps after this reset must keep their order.
		curve.Clear(Vector3.zero, Vector3.forward);
		curve.PrependArcRadius(GetSurfaceLength(trainLength, minimumSurfaceLength), this.Radius, Vector3.up);
		curve.PrependArcRadius(Mathf.Deg2Rad * this.DigAngle * this.DigRadius, this.DigRadius, Vector3.Cross(curve.StartDirection, Vector3.up));
		// Reads the start position and direction left by the dig arc just prepended. The remaining
		// target drop, floored at zero, is divided by the vertical component of the direction to
		// give a length along the slope.
		float underSurfaceLength = Math.Abs(Math.Max(0f, Mathf.Max(this.Depth, minimumDepth) + 2f * curve.StartPosition.y) / curve.StartDirection.y);
		trainLength += 0.01f;
		curve.PrependLine(underSurfaceLength);
		curve.PrependArcRadius(Mathf.Deg2Rad * this.DigAngle * this.DigRadius, -this.DigRadius, Vector3.Cross(curve.StartDirection, Vector3.up));
		curve.PrependLine(trainLength + this.ExtraStartingLength);
		// These steps repeat the prepended dig, underground run and level-out on the far end of
		// the path.
		curve.AddArcRadius(Mathf.Deg2Rad * this.DigAngle * this.DigRadius, this.DigRadius, Vector3.right);
		curve.AddLine(underSurfaceLength);
		curve.AddArcRadius(Mathf.Deg2Rad * this.DigAngle * this.DigRadius, -this.DigRadius, Vector3.right);
		curve.AddLine(trainLength);
	}
	public static void SetupMainSegment(Curve curve, float radius, float trainLength, float extraLength = 0f, float minimumSurfaceLength = 0f)
	{
		curve.Clear(Vector3.zero, Vector3.forward);
		curve.PrependArcRadius(Mathf.Max(trainLength + extraLength, minimumSurfaceLength), radius, Vector3.up);
	}
	public static float GetRadius(float angle, float standardWagonLength)
	{
		// A chord of length L spanning angle θ has radius L/2 / sin(θ/2). For example, an angle of
		// 60 gives 0.5·26.627/0.5 = 26.627, and the sign of the angle sets which way the path
		// bends.
		return Mathf.Sign(angle) * 0.5f * standardWagonLength / Mathf.Sin(Mathf.Deg2Rad * Mathf.Abs(angle) * 0.5f);
	}
}
