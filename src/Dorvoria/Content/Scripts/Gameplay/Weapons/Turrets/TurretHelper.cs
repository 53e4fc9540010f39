using Unity.Mathematics;
using UnityEngine;

/// <summary>Aiming of turrets: the yaw and pitch, in degrees, that point a barrel lying muzzleHeight above the pivot at a target.</summary>
public static class TurretHelper
{
    public static float2 CalculateRotation(RigidTransform pivot, float3 target, float muzzleHeight)
    {
        Vector3 local = Quaternion.Inverse(pivot.rot) * (Vector3)(target - pivot.pos);
        float distance = new Vector2(local.x, local.z).magnitude;
        float range = Mathf.Sqrt(distance * distance + local.y * local.y);
        float pitch = Mathf.Atan2(local.y, distance) - Mathf.Asin(Mathf.Min(1f, muzzleHeight / range));
        return new float2(Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg, pitch * Mathf.Rad2Deg);
    }
}
