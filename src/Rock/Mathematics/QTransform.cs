using System;
using UnityEngine;

// Position and rotation of a transform (no scale), in world space or relative to a parent.
[Serializable]
public struct QTransform : IEquatable<QTransform>
{
    public static readonly QTransform Identity = new QTransform(Vector3.zero, Quaternion.identity);

    public Vector3 Position;
    public Quaternion Orientation;

    public QTransform(Vector3 position, Quaternion orientation)
    {
        Position = position;
        Orientation = orientation;
    }

    // World position and rotation of the transform.
    public QTransform(Transform transform) : this(transform.position, transform.rotation) { }

    public static QTransform Local(Transform transform) => new QTransform(transform.localPosition, transform.localRotation);

    // Placed at the middle of the two points, looking from 'back' to 'front'.
    public static QTransform FromPoints(Vector3 front, Vector3 back, Vector3 up) => new QTransform((front + back) * 0.5f, Quaternion.LookRotation(front - back, up));

    public Vector3 Forward => Orientation * Vector3.forward;
    public Vector3 Up => Orientation * Vector3.up;
    public Vector3 Right => Orientation * Vector3.right;

    // Sets the world position and rotation of the transform.
    public void AssignTo(Transform transform) => transform.SetPositionAndRotation(Position, Orientation);
    public void AssignToLocal(Transform transform)
    {
        transform.localPosition = Position;
        transform.localRotation = Orientation;
    }

    // 'child' relative to 'parent' (both in the same space).
    public static QTransform CalculateLocalTransform(QTransform parent, QTransform child) => CalculateLocalTransform(ref parent, ref child);
    public static QTransform CalculateLocalTransform(ref QTransform parent, ref QTransform child)
    {
        var inverse = Quaternion.Inverse(parent.Orientation);
        return new QTransform(inverse * (child.Position - parent.Position), inverse * child.Orientation);
    }

    public static void CalculateLocalTransform(ref QTransform parent, ref QTransform child, ref QTransform local) => local = CalculateLocalTransform(ref parent, ref child);
    public static void CalculateLocalTransform(QTransform parent, QTransform child, ref QTransform local) => local = CalculateLocalTransform(ref parent, ref child);
    public static QTransform CalculateLocalTransform(Transform parent, Transform child) => CalculateLocalTransform(new QTransform(parent), new QTransform(child));
    public static QTransform CalculateLocalTransform(QTransform parent, Transform child) => CalculateLocalTransform(parent, new QTransform(child));
    public static Quaternion CalculateLocalTransform(Quaternion parent, Quaternion child) => Quaternion.Inverse(parent) * child;

    // World transform of 'local' placed relative to 'parent'.
    public static QTransform CalculateWorldTransform(QTransform local, QTransform parent) => CalculateWorldTransform(ref local, ref parent);
    public static QTransform CalculateWorldTransform(ref QTransform local, ref QTransform parent) => new QTransform(parent.Position + parent.Orientation * local.Position, parent.Orientation * local.Orientation);
    public static void CalculateWorldTransform(ref QTransform local, ref QTransform parent, ref QTransform world) => world = CalculateWorldTransform(ref local, ref parent);
    public static QTransform CalculateWorldTransform(QTransform local, Transform parent) => CalculateWorldTransform(local, new QTransform(parent));

    // The parent that places a child with the given 'local' transform at 'world'.
    public static QTransform CalculateParentTransform(QTransform world, QTransform local)
    {
        var orientation = world.Orientation * Quaternion.Inverse(local.Orientation);
        return new QTransform(world.Position - orientation * local.Position, orientation);
    }

    public static void CalculateParentTransform(QTransform world, QTransform local, ref QTransform parent) => parent = CalculateParentTransform(world, local);
    public static QTransform CalculateParentTransform(Transform world, QTransform local) => CalculateParentTransform(new QTransform(world), local);

    public static implicit operator QTransform(Transform transform) => new QTransform(transform);
    public static explicit operator Unity.Mathematics.RigidTransform(QTransform transform) => new Unity.Mathematics.RigidTransform(transform.Orientation, transform.Position);

    public bool Equals(QTransform other) => Position.Equals(other.Position) && Orientation.Equals(other.Orientation);
    public override bool Equals(object obj) => obj is QTransform other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Position, Orientation);
    public override string ToString() => $"{Position} {Orientation}";
}

// A transform stored relative to a parent transform (spawn points and the like).
public readonly struct RelativeTransform
{
    public readonly Transform Parent;
    public readonly QTransform LocalTransform;

    public RelativeTransform(Transform parent, ref QTransform localTransform)
    {
        Parent = parent;
        LocalTransform = localTransform;
    }

    public QTransform WorldTransform => QTransform.CalculateWorldTransform(LocalTransform, Parent);
    public Vector3 WorldPosition => WorldTransform.Position;
    public Quaternion WorldRotation => WorldTransform.Orientation;
}

// Direction as horizontal angle (Azimuth, around Y from +Z towards +X) and vertical angle (Elevation, up is
// positive), both in radians.
[Serializable]
public struct AzimuthElevation
{
    public float Azimuth;
    public float Elevation;

    public AzimuthElevation(ref Vector3 direction)
    {
        float horizontal = (float)Math.Sqrt(direction.x * direction.x + direction.z * direction.z);
        Azimuth = (float)Math.Atan2(direction.x, direction.z);
        Elevation = (float)Math.Atan2(direction.y, horizontal);
    }

    public AzimuthElevation(ref Quaternion rotation)
    {
        var forward = rotation * Vector3.forward;
        this = new AzimuthElevation(ref forward);
    }

    public AzimuthElevation(Quaternion rotation) : this(ref rotation) { }

    // Rotation looking in the direction, with the roll (radians) around it.
    public Quaternion GetQuaternion(float roll = 0f) => Quaternion.Euler(-Elevation * Mathf.Rad2Deg, Azimuth * Mathf.Rad2Deg, roll * Mathf.Rad2Deg);

    // Turns the rotation by the yaw and the pitch (radians, pitch up is positive), keeping the elevation in [minElevation, maxElevation].
    public static void Add(ref Quaternion rotation, float deltaYaw, float deltaPitch, float minElevation, float maxElevation)
    {
        var angles = new AzimuthElevation(ref rotation);
        angles.Azimuth += deltaYaw;
        angles.Elevation = Mathf.Clamp(angles.Elevation + deltaPitch, minElevation, maxElevation);
        rotation = angles.GetQuaternion();
    }
}
