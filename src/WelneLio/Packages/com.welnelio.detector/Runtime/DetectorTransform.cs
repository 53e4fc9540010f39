/*
 * Caches a detector's world position and rotation read from a job-side transform. It falls back to
 * the origin and identity rotation when the transform is invalid.
 */
using Unity.Mathematics;
using UnityEngine.Jobs;

public struct DetectorTransform
{
	public float3 Position;

	public quaternion Rotation;

	/// <summary>
	/// The rotated +Z axis.
	/// </summary>
	public float3 Forward => math.forward(Rotation);

	public RigidTransform Transform => new RigidTransform(Rotation, Position);

	public DetectorTransform(TransformAccess transform)
	{
		if (transform.isValid)
		{
			RigidTransform rigidTransform = new RigidTransform(transform.localToWorldMatrix);
			Position = rigidTransform.pos;
			Rotation = rigidTransform.rot;
		}
		else
		{
			Position = default(float3);
			Rotation = quaternion.identity;
		}
	}
}
