/*
 * Holds a serializable name and value pair for one shader property, plus struct handlers that each
 * read one property type from a material or a property block through a shared generic interface. A
 * caller picks the handler matching the value type and passes an integer property id. Because the
 * handlers are structs, they can be used as generic type arguments constrained to the interface.
 */
using System;
using UnityEngine;

/// <summary>A named shader property value kept on a stripped prefab (see <see cref="RendererMaterialProperties"/>).</summary>
[Serializable]
public struct ShaderMaterialProperty<T>
{
    /// <summary>
    /// The handlers take an integer property id, not this name.
    /// </summary>
    public string Name;
    public T Value;
}

/// <summary>Reads one kind of shader property from a material or a property block.</summary>
public interface IShaderPropertyHandler<T>
{
    /// <summary>
    /// Both overloads read the same property id, one from a material and one from a property block
    /// that overrides material values per renderer.
    /// </summary>
    T GetValue(Material material, int propertyId);
    T GetValue(MaterialPropertyBlock block, int propertyId);
}

public struct ShaderPropertyFloatHandler : IShaderPropertyHandler<float>
{
    public float GetValue(Material material, int propertyId) => material.GetFloat(propertyId);
    public float GetValue(MaterialPropertyBlock block, int propertyId) => block.GetFloat(propertyId);
}

public struct ShaderPropertyIntegerHandler : IShaderPropertyHandler<int>
{
    /// <summary>
    /// Reads with GetInteger, the integer property type, rather than reading a float and converting
    /// it.
    /// </summary>
    public int GetValue(Material material, int propertyId) => material.GetInteger(propertyId);
    public int GetValue(MaterialPropertyBlock block, int propertyId) => block.GetInteger(propertyId);
}

public struct ShaderPropertyColorHandler : IShaderPropertyHandler<Color>
{
    public Color GetValue(Material material, int propertyId) => material.GetColor(propertyId);
    public Color GetValue(MaterialPropertyBlock block, int propertyId) => block.GetColor(propertyId);
}

public struct ShaderPropertyVectorHandler : IShaderPropertyHandler<Vector4>
{
    public Vector4 GetValue(Material material, int propertyId) => material.GetVector(propertyId);
    public Vector4 GetValue(MaterialPropertyBlock block, int propertyId) => block.GetVector(propertyId);
}

public struct ShaderPropertyTextureHandler : IShaderPropertyHandler<Texture>
{
    public Texture GetValue(Material material, int propertyId) => material.GetTexture(propertyId);
    public Texture GetValue(MaterialPropertyBlock block, int propertyId) => block.GetTexture(propertyId);
}

public struct ShaderPropertyMatrixHandler : IShaderPropertyHandler<Matrix4x4>
{
    public Matrix4x4 GetValue(Material material, int propertyId) => material.GetMatrix(propertyId);
    public Matrix4x4 GetValue(MaterialPropertyBlock block, int propertyId) => block.GetMatrix(propertyId);
}

public struct ShaderPropertyVectorArrayHandler : IShaderPropertyHandler<Vector4[]>
{
    public Vector4[] GetValue(Material material, int propertyId) => material.GetVectorArray(propertyId);
    public Vector4[] GetValue(MaterialPropertyBlock block, int propertyId) => block.GetVectorArray(propertyId);
}
