/*
 * Extensions that give the aim point and radius of a GameObject or Target. They use the Target
 * component when present; otherwise they log a warning and fall back to the object's physical
 * bounds. Also provides team enmity and distance to a target's surface.
 */
using UnityEngine;

public static class TargetExtensions
{
    public static Vector3 GetAimPoint(this GameObject obj, out float radius)
    {
        // GetComponent may return null, which sends the call down the bounds path.
        return GetAimPoint(obj, obj.GetComponent<Target>(), out radius);
    }

    public static Vector3 GetAimPoint(this GameObject obj)
    {
        return GetAimPoint(obj, out _);
    }

    public static Vector3 GetAimPoint(this GameObject obj, Target targetComponent)
    {
        return GetAimPoint(obj, targetComponent, out _);
    }

    public static Vector3 GetAimPoint(this GameObject obj, Target targetComponent, out float radius)
    {
        if (targetComponent != null)
        {
            radius = targetComponent.Radius;
            return targetComponent.WorldAimPoint;
        }

        Debug.LogWarning($"Using slow path for CalculateAimPoint, add 'Target' component to '{(obj.transform.GetPath())}'", obj);

        // The radius is the bounds half-diagonal: bounds of size 2x2x2 give extents of 1 on each
        // axis and a radius of about 1.73.
        var bounds = obj.GetPhysicalBounds(Layers.MaskPhysicalObject, true, false, false);

        radius = bounds.extents.magnitude;
        return bounds.center;
    }

    public static Vector3 GetAimPoint(this Target target, out float radius)
    {
        return GetAimPoint(target.gameObject, target, out radius);
    }

    public static Vector3 GetAimPoint(this Target target)
    {
        return GetAimPoint(target.gameObject, target);
    }

    public static Vector3 GetAimPointLocal(this Target target, out float radius)
    {
        // Converts the world aim point into the target transform's local space.
        return target.transform.InverseTransformPoint(target.GetAimPoint(out radius));
    }

    public static bool IsEnemy(this Target target, TeamId otherTeam)
    {
        // A target without a team is never treated as an enemy.
        return target.Team != null && TeamRelations.IsEnemyOf(target.Team, otherTeam);

    }

    public static float DistanceTo(this Target target, Vector3 point)
    {
        // Distance to a sphere of Radius around the aim point: 5 units away with radius 2 gives 3,
        // and any point inside gives 0.
        return Mathf.Max((target.WorldAimPoint - point).magnitude - target.Radius, 0);
    }
}
