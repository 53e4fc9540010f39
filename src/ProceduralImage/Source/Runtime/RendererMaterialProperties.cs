/*
 * Stores shader property overrides grouped by type. On enable, it writes all of them into a fresh
 * MaterialPropertyBlock and sets that block on the target Renderer. Because of ExecuteInEditMode,
 * this also happens in the editor. ShaderPropertyUtils.TryAddProperty decides which block values
 * are worth storing by comparing them with a material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class RendererMaterialProperties : MonoBehaviour
{
    [NotNull]
    public Renderer Renderer;

    public ShaderMaterialProperty<float>[] Floats = EmptyArray<ShaderMaterialProperty<float>>.Value;

    public ShaderMaterialProperty<int>[] Ints = EmptyArray<ShaderMaterialProperty<int>>.Value;

    public ShaderMaterialProperty<float>[] Ranges = EmptyArray<ShaderMaterialProperty<float>>.Value;

    public ShaderMaterialProperty<Color>[] Colors = EmptyArray<ShaderMaterialProperty<Color>>.Value;

    public ShaderMaterialProperty<Vector4>[] Vectors = EmptyArray<ShaderMaterialProperty<Vector4>>.Value;

    public ShaderMaterialProperty<Matrix4x4>[] Matrices = EmptyArray<ShaderMaterialProperty<Matrix4x4>>.Value;

    public ShaderMaterialProperty<Vector4[]>[] VectorArrays = EmptyArray<ShaderMaterialProperty<Vector4[]>>.Value;

    public ShaderMaterialProperty<Texture>[] Textures = EmptyArray<ShaderMaterialProperty<Texture>>.Value;

    private void OnEnable()
    {
        // Without a Renderer, nothing is applied and nothing is cleared.
        if (Renderer == null)
        {
            return;
        }

        // A new block replaces any block already on the renderer, so overrides set there earlier
        // are dropped.
        var block = new MaterialPropertyBlock();

        foreach (var data in Floats)
        {
            block.SetFloat(data.Name, data.Value);
        }

        foreach (var data in Ints)
        {
            block.SetInteger(data.Name, data.Value);
        }

        // Ranges are written with SetFloat, the same as Floats.
        foreach (var data in Ranges)
        {
            block.SetFloat(data.Name, data.Value);
        }

        foreach (var data in Colors)
        {
            block.SetColor(data.Name, data.Value);
        }

        foreach (var data in Vectors)
        {
            block.SetVector(data.Name, data.Value);
        }

        foreach (var data in Matrices)
        {
            block.SetMatrix(data.Name, data.Value);
        }

        foreach (var data in VectorArrays)
        {
            block.SetVectorArray(data.Name, data.Value);
        }

        foreach (var data in Textures)
        {
            block.SetTexture(data.Name, data.Value);
        }

        Renderer.SetPropertyBlock(block);
    }
}

public static class ShaderPropertyUtils
{
    /// <summary>
    /// Records a property only when the block has it and the material either lacks it or holds a
    /// different value. Example: block _Color red and material red adds nothing and returns false,
    /// while block red and material white adds red and returns true. THandler is a struct, so
    /// default(THandler) gives a usable handler without allocating.
    /// </summary>
    public static bool TryAddProperty<THandler, T>(
        MaterialPropertyBlock block,
        Material material,
        List<ShaderMaterialProperty<T>> parameters,
        string name) where THandler : struct, IShaderPropertyHandler<T>
    {
        var propertyId = Shader.PropertyToID(name);
        var handler = default(THandler);

        if (block.HasProperty(propertyId) &&
            (!material.HasProperty(propertyId) ||
             !EqualityComparer<T>.Default.Equals(
                 handler.GetValue(material, propertyId),
                 handler.GetValue(block, propertyId))))
        {
            parameters.Add(new ShaderMaterialProperty<T>
            {
                Name = name,
                Value = handler.GetValue(block, propertyId),
            });

            return true;
        }

        return false;
    }
}
