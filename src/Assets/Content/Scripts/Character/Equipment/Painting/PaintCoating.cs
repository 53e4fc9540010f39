/*
 * Holds the parameters for a paint coating: a 2D color gradient mapped onto a surface by a
 * transform built from tiling, offset, skew, rotation and perspective. CalculateMatrix folds those
 * fields into one matrix. Serialize and Deserialize must keep the same field order, because the
 * stream carries no field tags. Validate only forwards to the gradient.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public struct PaintCoating
{
    /// <summary>
    /// These caps are passed to the gradient's Serialize call; Deserialize passes none.
    /// </summary>
    public static readonly int MaxGradientColors = 32;
    public static readonly int MaxHeight = 8;

    public Vector2 Tiling;
    public Vector2 Offset;
    public Vector2 Skew0;
    public Vector2 Skew1;
    public Vector3 Rotation;
    public Vector3 Perspective;
    [Range(0f,1f)]
    public float HueReplacementRange;
    public bool Gradient;
    public TextureWrapMode WrapX;
    public TextureWrapMode WrapY;
    public PaintGradient2d Color;

    /// <summary>
    /// The defaults give an identity mapping: unit tiling, no offset, skew, rotation or
    /// perspective, and repeat wrapping on both axes.
    /// </summary>
    public PaintCoating(Color color)
    {
        Tiling = Vector2.one;
        Offset = Vector2.zero;
        Skew0 = Vector2.zero;
        Skew1 = Vector2.zero;
        Rotation = Vector3.zero;
        Perspective = Vector3.zero;
        HueReplacementRange = 0.03f;
        Gradient = true;
        WrapX = TextureWrapMode.Repeat;
        WrapY = TextureWrapMode.Repeat;
        Color = new PaintGradient2d(color);
    }

    public void Validate()
    {
        Color.Validate();
    }

    /// <summary>
    /// Matrices apply right to left: rotation first, then skew, move, scale and perspective. X is
    /// left alone by scale and move, so tiling and offset act in the Y/Z plane.
    /// </summary>
    public void CalculateMatrix(out Matrix4x4 result)
    {
        var scale = Matrix4x4.Scale(new Vector3(1f, Tiling.x, Tiling.y));
        var move = Matrix4x4.Translate(new Vector3(0f, Offset.x, Offset.y));
        var skew = Matrix4x4.identity;
        // Skew angles are in degrees and are turned into shear factors by their tangent, so 45°
        // gives a factor of 1.
        skew.m12 = Mathf.Tan(Skew0.x * Mathf.Deg2Rad);
        skew.m10 = Mathf.Tan(Skew0.y * Mathf.Deg2Rad);
        skew.m20 = Mathf.Tan(Skew1.x * Mathf.Deg2Rad);
        skew.m21 = Mathf.Tan(Skew1.y * Mathf.Deg2Rad);
        var proj = Matrix4x4.identity;
        // These values fill the bottom row, which makes the resulting w depend on the input point;
        // when all three are zero the matrix stays affine.
        proj.m30 = Perspective.x;
        proj.m31 = Perspective.y;
        proj.m32 = Perspective.z;
        result = proj * scale * move * skew * Matrix4x4.Rotate(Quaternion.Euler(Rotation));
    }

    public void Serialize(NetworkWriter writer)
    {
        // Vectors are sent as half-precision floats, so large values and fine fractions lose
        // precision on the receiving side.
        writer.WriteHalf2(Tiling);
        writer.WriteHalf2(Offset);
        writer.WriteHalf2(Skew0);
        writer.WriteHalf2(Skew1);
        writer.WriteHalf3(Rotation);
        writer.WriteHalf3(Perspective);
        writer.WriteUNorm16(HueReplacementRange);
        writer.WriteBool(Gradient);
        writer.WriteByte((byte)WrapX);
        writer.WriteByte((byte)WrapY);
        Color.Serialize(writer, MaxGradientColors, MaxHeight);
    }

    public void Deserialize(NetworkReader reader)
    {
        Tiling = reader.ReadHalf2();
        Offset = reader.ReadHalf2();
        Skew0 = reader.ReadHalf2();
        Skew1 = reader.ReadHalf2();
        Rotation = reader.ReadHalf3();
        Perspective = reader.ReadHalf3();
        HueReplacementRange = reader.ReadUNorm16();
        Gradient = reader.ReadBool();
        WrapX = (TextureWrapMode)reader.ReadByte();
        WrapY = (TextureWrapMode)reader.ReadByte();
        Color.Deserialize(reader);
    }
}
