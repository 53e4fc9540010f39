using System;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>A property of a material asset, chosen by name in the inspector, that a timeline element drives.</summary>
[Serializable]
public struct MaterialProperty
{
    public Material Material;
    public string Property;

    public int PropertyId => Shader.PropertyToID(Property);
}

/// <summary>Limits the properties a <see cref="MaterialProperty"/> field may pick to the given shader property types.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class MaterialPropertyAttribute : PropertyAttribute
{
    public readonly ShaderPropertyType[] Types;

    public MaterialPropertyAttribute(params ShaderPropertyType[] types) => Types = types;
}
