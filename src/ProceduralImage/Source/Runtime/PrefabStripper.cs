/*
 * Strips a non-persistent GameObject hierarchy down to the component types listed in
 * PrefabStripperConfig, while keeping renderer MaterialPropertyBlock overrides. StripPrefab
 * gathers every component, orders them with SortByDependencies and destroys each one whose type is
 * not allowed. For each surviving Renderer whose block is non-empty, it calls ExtractProperties.
 * ExtractProperties keeps only the block values that differ from the shared material and stores
 * them on a new RendererMaterialProperties component.
 */
using System;
using System.Collections.Generic;
using Rock;
using UnityEditor;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityObject = UnityEngine.Object;

public static class PrefabStripper
{
    /// <summary>
    /// Scratch lists reused by every ExtractProperties call. Each one is scoped with Temporary()
    /// there and copied out with ToArray.
    /// </summary>
    private static List<ShaderMaterialProperty<float>> m_tmpFloats = new List<ShaderMaterialProperty<float>>();
    private static List<ShaderMaterialProperty<int>> m_tmpInts = new List<ShaderMaterialProperty<int>>();
    private static List<ShaderMaterialProperty<Color>> m_tmpColors = new List<ShaderMaterialProperty<Color>>();
    private static List<ShaderMaterialProperty<Vector4>> m_tmpVectors = new List<ShaderMaterialProperty<Vector4>>();
    private static List<ShaderMaterialProperty<Texture>> m_tmpTextures = new List<ShaderMaterialProperty<Texture>>();
    private static List<ShaderMaterialProperty<Matrix4x4>> m_tmpMatrices = new List<ShaderMaterialProperty<Matrix4x4>>();
    private static List<ShaderMaterialProperty<Vector4[]>> m_tmpVectorArrays = new List<ShaderMaterialProperty<Vector4[]>>();

    public static void StripPrefab(GameObject obj)
    {
        if (obj != null && !obj.IsPersistent())
        {
            var comps = new List<Component>();
            var block = new MaterialPropertyBlock();

            // Passing true includes inactive children, so disabled parts of the hierarchy are
            // stripped too.
            obj.GetComponentsInChildren(true, comps);

            // Order matters because Unity refuses to destroy a component that another remaining
            // component requires.
            comps.SortByDependencies();

            foreach (var comp in comps)
            {
                // The type match is exact, so a subclass of an allowed type is destroyed unless it
                // is listed itself.
                if (!PrefabStripperConfig.AllowedComponents.Contains(comp.GetType()))
                {
                    UnityObject.DestroyImmediate(comp);
                }

                // A destroyed component compares equal to null under Unity's overloaded ==, so it
                // is skipped here.
                if (comp != null)
                {
                    // Renderers that already carry RendererMaterialProperties are skipped, so
                    // stripping twice does not add a second one.
                    if (
                        comp is Renderer renderer &&
                        !comp.TryGetComponent<RendererMaterialProperties>(out var meta) &&
                        renderer.sharedMaterial != null &&
                        renderer.HasPropertyBlock())
                    {
                        // get the property block and check if if is not empty
                        renderer.GetPropertyBlock(block);
                        if (!block.isEmpty)
                        {
                            ExtractProperties(renderer, block, renderer.sharedMaterial);
                        }
                    }
                }
            }
        }
    }

    private static void ExtractProperties(Renderer renderer, MaterialPropertyBlock block, Material material)
    {
        var shader = material.shader;
        var overridesChanged = false;
        using var _1 = m_tmpColors.Temporary();
        using var _2 = m_tmpVectors.Temporary();
        using var _3 = m_tmpFloats.Temporary();
        using var _4 = m_tmpTextures.Temporary();
        using var _5 = m_tmpInts.Temporary();
        using var _6 = m_tmpVectorArrays.Temporary();
        using var _7 = m_tmpMatrices.Temporary();

        // Range properties are read as floats into the same list as Float properties, so the saved
        // Ranges array stays empty.
        for (var i = 0; i < shader.GetPropertyCount(); i++)
        {
            var name = shader.GetPropertyName(i);
            var type = shader.GetPropertyType(i);

            switch (type)
            {
                case ShaderPropertyType.Color:
                    overridesChanged |= ShaderPropertyUtils.TryAddProperty<ShaderPropertyColorHandler, Color>(
                        block,
                        material,
                        m_tmpColors,
                        name);
                    break;
                case ShaderPropertyType.Vector:
                    overridesChanged |= ShaderPropertyUtils.TryAddProperty<ShaderPropertyVectorHandler, Vector4>(
                        block,
                        material,
                        m_tmpVectors,
                        name);
                    break;
                case ShaderPropertyType.Float:
                    overridesChanged |= ShaderPropertyUtils.TryAddProperty<ShaderPropertyFloatHandler, float>(
                        block,
                        material,
                        m_tmpFloats,
                        name);
                    break;
                case ShaderPropertyType.Range:
                    overridesChanged |= ShaderPropertyUtils.TryAddProperty<ShaderPropertyFloatHandler, float>(
                        block,
                        material,
                        m_tmpFloats,
                        name);
                    break;
                case ShaderPropertyType.Texture:
                    overridesChanged |= ShaderPropertyUtils.TryAddProperty<ShaderPropertyTextureHandler, Texture>(
                        block,
                        material,
                        m_tmpTextures,
                        name);
                    break;
                case ShaderPropertyType.Int:
                    overridesChanged |= ShaderPropertyUtils.TryAddProperty<ShaderPropertyIntegerHandler, int>(
                        block,
                        material,
                        m_tmpInts,
                        name);
                    break;
            }
        }
        // ShaderPropertyType has no matrix or vector-array kind, so those properties are checked
        // by the names configured in PrefabStripperConfig.
        foreach (var propertyName in PrefabStripperConfig.ShaderVectorArrayProperties)
        {
            overridesChanged |= ShaderPropertyUtils.TryAddProperty<ShaderPropertyVectorArrayHandler, Vector4[]>(
                block,
                material,
                m_tmpVectorArrays,
                propertyName);
        }
        foreach (var propertyName in PrefabStripperConfig.ShaderMatrixProperties)
        {
            overridesChanged |= ShaderPropertyUtils.TryAddProperty<ShaderPropertyMatrixHandler, Matrix4x4>(
                block,
                material,
                m_tmpMatrices,
                propertyName);
        }

        // The component is disabled while its fields are filled and then enabled, so its OnEnable
        // applies a complete block.
        if (overridesChanged)
        {
            var properties = renderer.gameObject.AddComponent<RendererMaterialProperties>();
            properties.enabled = false;
            properties.Renderer = renderer;
            properties.Colors = m_tmpColors.ToArray();
            properties.Vectors = m_tmpVectors.ToArray();
            properties.Floats = m_tmpFloats.ToArray();
            properties.Textures = m_tmpTextures.ToArray();
            properties.Ints = m_tmpInts.ToArray();
            properties.Matrices = m_tmpMatrices.ToArray();
            properties.VectorArrays = m_tmpVectorArrays.ToArray();
            properties.enabled = true;
        }
    }
}
