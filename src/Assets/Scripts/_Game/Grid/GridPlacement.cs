/*
 * Stores a module's placement in a grid container as byte coordinates in half-unit cubes plus a Y
 * rotation in quarter turns from 0 to 3. Placements are built from a transform or a world pose by
 * dividing by 0.5 and rounding. Apply and Snap write a placement back to a transform. The type
 * also rotates module sizes and exterior directions, and packs a placement into 16 bits for
 * network transfer. Equality and hashing compare all four bytes.
 */
namespace Dorvoria
{
using UnityEngine.UIElements;
using UI = global::UI;

using System;
using UnityEditor;
using UnityEngine;

[Serializable]
public struct GridPlacement : IEquatable<GridPlacement> {

    public byte X, Y, Z, RotationY;

    public Vector3I GridPosition => new Vector3I(X, Y, Z);

    public Vector3 LocalPosition => new Vector3(X, Y, Z) * 0.5f;

    public Quaternion LocalRotation => Quaternion.Euler(0, RotationY * 90, 0);

    public Vector4 Vector => new Vector4(X, Y, Z, RotationY);

    public GridPlacement(int x, int y, int z, int rotationY) {
        X = (byte) x;
        Y = (byte) y;
        Z = (byte) z;
        // Rotation is reduced through MathUtil.Mod by 4. The coordinates use a plain byte cast,
        // which keeps only the low 8 bits.
        RotationY = (byte) MathUtil.Mod(rotationY, 4);
    }

    public GridPlacement(Vector3I position, int rotationY) : this(position.x, position.y, position.z, rotationY) {
    }

    public GridPlacement(Transform moduleTransform) {
        // Example: local position (1.0, 0, 2.6) divides to (2, 0, 5.2) and rounds to cube (2, 0,
        // 5).
        Vector3 localPosition = moduleTransform.localPosition / 0.5f;
        X = (byte) Mathf.RoundToInt(localPosition.x);
        Y = (byte) Mathf.RoundToInt(localPosition.y);
        Z = (byte) Mathf.RoundToInt(localPosition.z);
        RotationY = GetRotation(moduleTransform.localRotation);
    }


    public bool Equals(GridPlacement other) {
        return X == other.X && Y == other.Y && Z == other.Z && RotationY == other.RotationY;
    }

    public override bool Equals(object obj) {
        return obj is GridPlacement && Equals((GridPlacement) obj);
    }

    public override int GetHashCode() {
        // Each byte fills its own 8 bits, so distinct placements get distinct hashes.
        return X | (Y << 8) | (Z << 16) | (RotationY << 24);
    }

    public static byte GetRotation(Quaternion localRotation) {
        // Example: a yaw of 260 degrees gives 2.89 and rounds to 3; a yaw of 350 degrees rounds to
        // 4 and wraps to 0.
        return (byte) MathUtil.Mod(Mathf.RoundToInt(localRotation.eulerAngles.y / 90.0f), 4);
    }

    public static AxisFlags GetOrientedExteriorDirection(AxisFlags exteriorDirection, Quaternion moduleLocalRotation) {
        return exteriorDirection.Rotate(moduleLocalRotation);
    }

    public void Apply(Transform transform, Vector3I moduleSize, out Vector3I gridPosition, out Vector3I gridOrientedSize) {
        Quaternion rot = LocalRotation;
        gridPosition = GridPosition;
        gridOrientedSize = CalculateOrientedSize(moduleSize, rot);
        // Writing the rounded rotation and half-unit position back snaps the transform onto the
        // grid.
        transform.localRotation = rot;
        transform.localPosition = LocalPosition;
    }

    public BoundsI CalculateBounds(Vector3I moduleSize) {
        // A rotated size can have negative components. Example: size (1,1,2) at one quarter turn
        // becomes (2,1,-1), so the second point can lie below the position on some axes.
        return BoundsI.FromPoints(GridPosition, GridPosition + CalculateOrientedSize(moduleSize));
    }

    public Vector3I CalculateOrientedSize(Vector3I moduleSize) {
        return Vector3I.Round(LocalRotation * moduleSize);
    }

    public void CalculateOrientedSize(ref Vector3I moduleSize, ref AxisFlags exteriorDirection) {
        CalculateOrientedSize(LocalRotation, ref moduleSize, ref exteriorDirection);
    }

    public static GridPlacement FromWorld(Transform container, Vector3 worldPosition, Quaternion worldRotation) {
        Vector3 localPosition = container.InverseTransformPoint(worldPosition) / 0.5f;
        byte x = (byte) Mathf.RoundToInt(localPosition.x);
        byte y = (byte) Mathf.RoundToInt(localPosition.y);
        byte z = (byte) Mathf.RoundToInt(localPosition.z);
        // The container's world rotation is removed so the rotation is measured relative to the
        // container.
        int localRotY = GetRotation(Quaternion.Inverse(container.transform.rotation) * worldRotation);
        return new GridPlacement(x, y, z, localRotY);
    }

    public static Vector3I CalculateOrientedSize(Vector3I moduleSize, byte rotationY) {
        return CalculateOrientedSize(moduleSize, Quaternion.Euler(0, rotationY * 90, 0));
    }

    public static Vector3I CalculateOrientedSize(Vector3I moduleSize, Quaternion localRotation) {
        return Vector3I.Round(localRotation * moduleSize);
    }

    public static void CalculateOrientedSize(Quaternion localRotation, ref Vector3I moduleSize, ref AxisFlags exteriorDirection) {
        exteriorDirection = exteriorDirection.Rotate(localRotation);
        moduleSize = Vector3I.Round(localRotation * moduleSize);
    }

    public static void Snap(Transform transform, Vector3I moduleSize, out Vector3I gridPosition, out Vector3I gridOrientedSize) {
        GridPlacement placement = new GridPlacement(transform);
        placement.Apply(transform, moduleSize, out gridPosition, out gridOrientedSize);
    }

    public static ushort Compress(GridPlacement placement)
    {
        SmallBitFieldBuffer bits = new SmallBitFieldBuffer();
        // The bit widths cap X and Y at 15, Z at 63 and rotation at 3, for 16 bits in total.
        bits.WriteChecked(placement.X,  4);
        bits.WriteChecked(placement.Y,  4);
        bits.WriteChecked(placement.Z,  6);
        bits.WriteChecked(placement.RotationY, 2);

        return (ushort)bits.BitField.Bits;
    }

    public static GridPlacement Decompress(ushort compressed)
    {
        SmallBitFieldBuffer bits = new SmallBitFieldBuffer(compressed);

        GridPlacement placement = default;        
        // Fields are read in the same order and widths that Compress writes them.
        placement.X         = (byte)bits.Read( 4);
        placement.Y         = (byte)bits.Read( 4);
        placement.Z         = (byte)bits.Read( 6);
        placement.RotationY = (byte)bits.Read(2);
        return placement;
    }

    public static bool operator ==(GridPlacement a, GridPlacement b) {
        return a.Equals(b);
    }

    public static bool operator !=(GridPlacement a, GridPlacement b) {
        return !a.Equals(b);
    }

    public override string ToString()
    {
        return $"X: {X}, Y: {Y}, Z: {Z}, Rot: {RotationY}";
    }
}

}
