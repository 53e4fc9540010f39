/*
 * Integer vector and box types for grid work. Vector3I and Vector2I hold whole-number components
 * and compare, hash and print by them. BoundsI stores a box as two Vector3I corners, with Min
 * inside and Max outside. Conversions from Unity's float vectors round, floor or truncate, and
 * conversions back to float vectors are implicit. BoundsI builds FromPoints and Size on Vector3I's
 * Min, Max and subtraction, and its overlap test uses the same half-open rule as
 * Vector2I.Intersects.
 */
using System;
using UnityEngine;

// Integer 3D vector (grid cells and sizes).
[Serializable]
public struct Vector3I : IEquatable<Vector3I>
{
    public static readonly Vector3I Zero = new Vector3I(0, 0, 0);
    public static readonly Vector3I One = new Vector3I(1, 1, 1);

    public int x;
    public int y;
    public int z;

    public Vector3I(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    /// <summary>
    /// Math.Round uses its default midpoint rule, which rounds halves to the even integer: (2.5,
    /// -0.5, 3.5) gives (2, 0, 4).
    /// </summary>
    public static Vector3I Round(Vector3 v) => new Vector3I((int)Math.Round(v.x), (int)Math.Round(v.y), (int)Math.Round(v.z));
    /// <summary>
    /// Floor moves toward negative infinity, so -0.5 gives -1, while the explicit cast below
    /// truncates it to 0.
    /// </summary>
    public static Vector3I Floor(Vector3 v) => new Vector3I((int)Math.Floor(v.x), (int)Math.Floor(v.y), (int)Math.Floor(v.z));
    public static Vector3I Min(Vector3I a, Vector3I b) => new Vector3I(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
    public static Vector3I Max(Vector3I a, Vector3I b) => new Vector3I(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
    /// <summary>
    /// Each component is clamped on its own. With min (0,0,0) and max (9,9,9), (-3, 5, 12) becomes
    /// (0, 5, 9). Where min exceeds max in a component, the outer Max makes that component equal
    /// min.
    /// </summary>
    public static Vector3I Clamp(Vector3I v, Vector3I min, Vector3I max) => Max(min, Min(max, v));
    public static Vector3I Abs(Vector3I v) => new Vector3I(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
    /// <summary>
    /// Sign gives -1, 0 or 1 per component, so (-4, 0, 7) becomes (-1, 0, 1).
    /// </summary>
    public static Vector3I Sign(Vector3I v) => new Vector3I(Math.Sign(v.x), Math.Sign(v.y), Math.Sign(v.z));

    public static Vector3I operator +(Vector3I a, Vector3I b) => new Vector3I(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3I operator -(Vector3I a, Vector3I b) => new Vector3I(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3I operator -(Vector3I a) => new Vector3I(-a.x, -a.y, -a.z);
    /// <summary>
    /// Multiplication and division work per component, not as dot or cross products. Division
    /// truncates toward zero, so (7, -7, 9) / (2, 2, 3) is (3, -3, 3), and a zero component in the
    /// divisor throws DivideByZeroException.
    /// </summary>
    public static Vector3I operator *(Vector3I a, Vector3I b) => new Vector3I(a.x * b.x, a.y * b.y, a.z * b.z);
    public static Vector3I operator /(Vector3I a, Vector3I b) => new Vector3I(a.x / b.x, a.y / b.y, a.z / b.z);
    /// <summary>
    /// Scaling by a float returns a float Vector3, so (1, 2, 3) * 0.5f is (0.5, 1, 1.5).
    /// </summary>
    public static Vector3 operator *(Vector3I a, float b) => new Vector3(a.x * b, a.y * b, a.z * b);
    public static bool operator ==(Vector3I a, Vector3I b) => a.x == b.x && a.y == b.y && a.z == b.z;
    public static bool operator !=(Vector3I a, Vector3I b) => !(a == b);

    // Whole parts of the components (like a cast to int).
    public static explicit operator Vector3I(Vector3 v) => new Vector3I((int)v.x, (int)v.y, (int)v.z);
    /// <summary>
    /// The conversion is implicit, but components beyond 2^24 in magnitude may not be exact as
    /// floats.
    /// </summary>
    public static implicit operator Vector3(Vector3I v) => new Vector3(v.x, v.y, v.z);

    /// <summary>
    /// Equals and GetHashCode use the same three fields, so equal vectors hash alike and can key
    /// dictionaries and sets.
    /// </summary>
    public bool Equals(Vector3I other) => this == other;
    public override bool Equals(object obj) => obj is Vector3I other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => $"({x}, {y}, {z})";
}

// Integer 2D vector (texels, map cells).
[Serializable]
public struct Vector2I : IEquatable<Vector2I>
{
    public static readonly Vector2I Zero = new Vector2I(0, 0);
    public static readonly Vector2I One = new Vector2I(1, 1);

    public int x;
    public int y;

    public Vector2I(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    // The whole parts of the vector's components.
    public Vector2I(Vector2 v) : this((int)v.x, (int)v.y) { }

    public static Vector2I Min(Vector2I a, Vector2I b) => new Vector2I(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
    public static Vector2I Max(Vector2I a, Vector2I b) => new Vector2I(Math.Max(a.x, b.x), Math.Max(a.y, b.y));

    // True when the rectangles [minA, maxA) and [minB, maxB) (max excluded, as in BoundsI) overlap.
    public static bool Intersects(Vector2I minA, Vector2I maxA, Vector2I minB, Vector2I maxB) => minA.x < maxB.x && minB.x < maxA.x && minA.y < maxB.y && minB.y < maxA.y;

    public static Vector2I operator +(Vector2I a, Vector2I b) => new Vector2I(a.x + b.x, a.y + b.y);
    public static Vector2I operator -(Vector2I a, Vector2I b) => new Vector2I(a.x - b.x, a.y - b.y);
    public static bool operator ==(Vector2I a, Vector2I b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2I a, Vector2I b) => !(a == b);

    public static implicit operator Vector2(Vector2I v) => new Vector2(v.x, v.y);

    public bool Equals(Vector2I other) => this == other;
    public override bool Equals(object obj) => obj is Vector2I other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(x, y);
    public override string ToString() => $"({x}, {y})";
}

// Integer box: Min included, Max excluded (a grid module at Min with size Max - Min).
[Serializable]
public struct BoundsI : IEquatable<BoundsI>
{
    public Vector3I Min;
    /// <summary>
    /// Max is one past the last cell, so a box from (0,0,0) to (2,1,1) covers two cells along x.
    /// </summary>
    public Vector3I Max;

    public BoundsI(Vector3I min, Vector3I max)
    {
        Min = min;
        Max = max;
    }

    /// <summary>
    /// The corners are sorted per component, so (5, 0, 2) and (1, 3, 2) give Min (1, 0, 2) and Max
    /// (5, 3, 2). Equal points make a box of zero size that holds no cells.
    /// </summary>
    public static BoundsI FromPoints(Vector3I a, Vector3I b) => new BoundsI(Vector3I.Min(a, b), Vector3I.Max(a, b));

    /// <summary>
    /// The constructor does not reorder its corners, so a box built with Min above Max has negative
    /// Size components.
    /// </summary>
    public Vector3I Size => Max - Min;

    /// <summary>
    /// The comparisons allow equality, so a box contains itself and any box that touches its faces
    /// from inside.
    /// </summary>
    public bool Contains(BoundsI other) => other.Min.x >= Min.x && other.Min.y >= Min.y && other.Min.z >= Min.z && other.Max.x <= Max.x && other.Max.y <= Max.y && other.Max.z <= Max.z;
    /// <summary>
    /// The comparisons are strict, so boxes that only share a face do not overlap: for [0,2) and
    /// [2,4) on x, the test 2 &lt; 2 is false.
    /// </summary>
    public bool Intersects(BoundsI other) => Min.x < other.Max.x && other.Min.x < Max.x && Min.y < other.Max.y && other.Min.y < Max.y && Min.z < other.Max.z && other.Min.z < Max.z;

    public static bool operator ==(BoundsI a, BoundsI b) => a.Min == b.Min && a.Max == b.Max;
    public static bool operator !=(BoundsI a, BoundsI b) => !(a == b);
    public bool Equals(BoundsI other) => this == other;
    public override bool Equals(object obj) => obj is BoundsI other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Min, Max);
    public override string ToString() => $"[{Min} - {Max})";
}
