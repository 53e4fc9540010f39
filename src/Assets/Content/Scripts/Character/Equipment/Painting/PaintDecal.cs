/*
 * Describes a painted decal: an optional texture, the layers it targets, a placement transform and
 * a color gradient, along with binary network serialization. CalculateMatrix turns the placement
 * into a matrix that maps points into decal space. SetRotation derives Rotation from a surface
 * normal. Serialize and Deserialize share one fixed field order, and the gradient travels as a
 * length byte followed by its colors.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public struct PaintDecal
{
    public static readonly int MaxGradientLength = 16;
    /// <summary>
    /// This offset is added before rotating in CalculateMatrix and subtracted in SetRotation, so
    /// Rotation is always stored relative to it.
    /// </summary>
    public static readonly Vector3 BaseRotation = new Vector3(0f, -90f, 0f);

    [ResourceType(typeof(Texture2D), allowNull: true), JsonConverter(typeof(DynamicDefinitionJsonConverter))]
    public ResourceDefinition TextureResource;
    public PaintDecalLayer Layers;
    public Vector3 Position;
    public Vector3 Rotation;
    public Vector3 Scale;
    public Vector2 Skew;
    public Vector2 Wrap;
    public float CutoffAngle;
    [Range(0f,1f)]
    public float Overlay;

    public float GradientPosition;
    public float GradientRotation;
    public float GradientScale;
    [ColorUsage(true, true)]
    public Color[] Gradient;

    public PaintDecal(Color color)
    {
        TextureResource = null;
        Layers = PaintDecalLayer.All;
        Position = Vector3.zero;
        Rotation = Vector3.zero;
        Scale = Vector3.one;
        Skew = Vector2.zero;
        Wrap = Vector2.zero;
        CutoffAngle = 60f;
        Overlay = 0f;
        GradientPosition = 0f;
        GradientRotation = 0f;
        GradientScale = 1f;
        Gradient = new Color[]
        {
            color
        };
    }

    /// <summary>
    /// The struct copy would share the Gradient array reference, so the array is copied separately
    /// to keep the clone's colors independent.
    /// </summary>
    public PaintDecal Clone()
    {
        PaintDecal result = this;
        result.Gradient = Gradient.ToArray();
        return result;
    }

    public void Validate()
    {
        if (Gradient == null)
        {
            Gradient = new Color[]
            {
                Color.white
            };
        }
    }

    /// <summary>
    /// Points are first translated by -Position, then rotated by BaseRotation + Rotation, then
    /// sheared, and finally scaled by Scale.Rcp(). A Skew.x of 45° puts a shear factor of 1 into
    /// m01.
    /// </summary>
    public void CalculateMatrix(out Matrix4x4 result)
    {
        Matrix4x4 skew = Matrix4x4.identity;
        skew.m01 = Mathf.Tan(Skew.x * Mathf.Deg2Rad);
        skew.m10 = Mathf.Tan(Skew.y * Mathf.Deg2Rad);

        result = Matrix4x4.Scale(Scale.Rcp()) * skew * Matrix4x4.Rotate(Quaternion.Euler(BaseRotation + Rotation)) * Matrix4x4.Translate(-Position);
    }

    public void SetRotation(Vector3 normal, Vector3 up)
    {
        // Stores the Euler angles of the inverse look rotation minus BaseRotation, so that
        // BaseRotation + Rotation in CalculateMatrix gives back exactly those angles. The look
        // direction is -normal, pointing into the surface.
        Rotation = Quaternion.Inverse(Quaternion.LookRotation(-normal, up)).eulerAngles - BaseRotation;
    }

    public void SetRotation(Vector3 normal)
    {
        // 0.707 is about cos 45°. When the normal is within 45° of vertical, Vector3.up would be
        // close to parallel with it, so right is used as the up hint instead.
        SetRotation(normal, Mathf.Abs(Vector3.Dot(normal, Vector3.up)) > 0.707f ? Vector3.right : Vector3.up);
    }

    public void Serialize(NetworkWriter writer)
    {
        writer.SerializeDynamicDefinition(TextureResource);
        writer.WriteByte((byte)Layers);
        writer.WriteHalf3(Position);
        writer.WriteHalf3(Rotation);
        writer.WriteHalf3(Scale);
        writer.WriteHalf2(Skew);
        writer.WriteHalf2(Wrap);
        writer.WriteAngle16(CutoffAngle);
        writer.WriteUNorm16(Overlay);
        writer.WriteHalf(GradientPosition);
        writer.WriteHalf(GradientRotation);
        writer.WriteHalf(GradientScale);
        // At most MaxGradientLength colors are sent; for example, a 20-color gradient goes out as
        // its first 16 colors.
        byte gradLen = (byte)Math.Min(Gradient.Length, MaxGradientLength);
        writer.WriteByte(gradLen);
        for (int i = 0; i < gradLen; i++)
        {
            writer.WriteHalf4(Gradient[i]);
        }
    }

    public void Deserialize(NetworkReader reader)
    {
        TextureResource = reader.DeserializeDynamicDefinition() as ResourceDefinition;
        Layers = (PaintDecalLayer)reader.ReadByte();
        Position = reader.ReadHalf3();
        Rotation = reader.ReadHalf3();
        Scale = reader.ReadHalf3();
        Skew = reader.ReadHalf2();
        Wrap = reader.ReadHalf2();
        CutoffAngle = reader.ReadAngle16();
        Overlay = reader.ReadUNorm16();
        GradientPosition = reader.ReadHalf();
        GradientRotation = reader.ReadHalf();
        GradientScale = reader.ReadHalf();
        byte gradLen = reader.ReadByte();
        // The existing array is reused when its length matches, which avoids allocating a new one
        // for every message.
        if (Gradient == null || Gradient.Length != gradLen)
        {
            Gradient = new Color[gradLen];
        }
        for (int i = 0; i < gradLen; i++)
        {
            Gradient[i] = reader.ReadHalf4();
        }
    }
}
