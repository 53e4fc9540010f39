/*
 * Serializable struct mirroring the fields of Unity's terrain DetailPrototype, with conversions in
 * both directions that copy every field one to one. The implicit operator reads a prototype into a
 * definition; ToPrototype writes a definition onto an existing prototype, and the explicit
 * operator creates a fresh prototype and fills it through ToPrototype. Default is made by
 * converting a new prototype set to vertex-lit rendering with the prototype mesh enabled, so all
 * its other fields take DetailPrototype's own defaults.
 */
using System;
using UnityEngine;

[Serializable]
public struct DetailDefinition
{
    public float NoiseSpread;

    public float MinWidth;

    public float MaxWidth;

    public float MinHeight;

    public float MaxHeight;

    public GameObject Prototype;

    public Texture2D PrototypeTexture;

    public Color HealthyColor;

    public Color DryColor;

    public DetailRenderMode RenderMode;

    public bool UsePrototypeMesh;

    /// <summary>
    /// Overwrites every field of the prototype the caller passes in; no new instance is made here.
    /// </summary>
    public void ToPrototype(DetailPrototype result)
    {
        result.dryColor = DryColor;
        result.healthyColor = HealthyColor;
        result.maxHeight = MaxHeight;
        result.maxWidth = MaxWidth;
        result.minHeight = MinHeight;
        result.minWidth = MinWidth;
        result.noiseSpread = NoiseSpread;
        result.prototype = Prototype;
        result.prototypeTexture = PrototypeTexture;
        result.renderMode = RenderMode;
        result.usePrototypeMesh = UsePrototypeMesh;
    }

    public static readonly DetailDefinition Default = (DetailDefinition)new DetailPrototype
    {
        renderMode = DetailRenderMode.VertexLit,
        usePrototypeMesh = true
    };

    public static implicit operator DetailDefinition(DetailPrototype source)
    {
        return new DetailDefinition
        {
            DryColor = source.dryColor,
            HealthyColor = source.healthyColor,
            MaxHeight = source.maxHeight,
            MaxWidth = source.maxWidth,
            MinHeight = source.minHeight,
            MinWidth = source.minWidth,
            NoiseSpread = source.noiseSpread,
            Prototype = source.prototype,
            PrototypeTexture = source.prototypeTexture,
            RenderMode = source.renderMode,
            UsePrototypeMesh = source.usePrototypeMesh
        };
    }

    public static explicit operator DetailPrototype(DetailDefinition definition)
    {
        DetailPrototype result = new DetailPrototype();
        definition.ToPrototype(result);
        return result;
    }
}
