/*
 * Turns a paint coating and up to four decals into shader inputs and writes them onto a renderer's
 * materials. UpdateData builds the coating's colour lookup texture and matrix, plus a per-decal
 * matrix, gradient texture, packed parameters and layer mask, into four fixed slots. Apply then
 * picks the slots whose layers match the requested layer into a bit mask and joins each stored
 * matrix with the renderer-to-root matrix. It writes everything to each material the renderer
 * returns. The coating and gradient textures are created here and destroyed by Dispose, while
 * decal textures come from the decals' resources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class PaintPatternRuntime : IDisposable
{
    private Texture2D m_coatingTexture;
    private Matrix4x4 m_coatingMatrix;
    private MaterialPropertyBlock m_block;
    private float m_hueRange;
    private Texture2D[] m_decalGradient;
    private Matrix4x4[] m_decalMatrix;
    private PaintDecalLayer[] m_decalLayers;
    /// <summary>
    /// The four slots match the four DecalId and DecalGradientId entries in PaintPatternProperties,
    /// so these arrays are sized to four from the start.
    /// </summary>
    private Texture2D[] m_decalTextures = new Texture2D[4];
    private Vector4[] m_gradientTransforms = new Vector4[4];
    private Vector4[] m_decalCutoffOverlayWrapXY = new Vector4[4];

    public Texture2D CoatingTexture => m_coatingTexture;
    public Matrix4x4 CoatingMatrix => m_coatingMatrix;
    public MaterialPropertyBlock PropertyBlock => null;
    public ArrayReader<Texture2D> DecalGradients => m_decalGradient;
    public ArrayReader<Texture2D> DecalTextures => m_decalTextures;

    /// <summary>
    /// Destroys only the textures created by UpdateCoatingGradient and UpdateDecalGradient; decal
    /// textures taken from resources are left alone.
    /// </summary>
    public void Dispose()
    {
        if (m_coatingTexture != null)
        {
            UnityEngine.Object.DestroyImmediate(m_coatingTexture);
            m_coatingTexture = null;
        }
        if (m_decalGradient == null)
            return;
        foreach (var d in m_decalGradient)
        {
            if (d != null)
                UnityEngine.Object.DestroyImmediate(d);
        }
        Array.Clear(m_decalGradient, 0, m_decalGradient.Length);
    }

    /// <summary>
    /// Must run before Apply, because the layer and matrix arrays Apply reads are first allocated
    /// here.
    /// </summary>
    public void UpdateData(in PaintCoating coating, ArrayReader<PaintDecal> decals)
    {
        if (m_decalGradient == null)
        {
            m_decalGradient = new Texture2D[4];
            m_decalMatrix = new Matrix4x4[4];
            m_decalLayers = new PaintDecalLayer[4];
        }

        m_hueRange = coating.HueReplacementRange;
        coating.CalculateMatrix(out m_coatingMatrix);
        UpdateCoatingGradient(in coating, ref m_coatingTexture);

        // Decals past the fourth are dropped. Slots above decalCount keep their old textures and
        // vectors, but their layers are cleared just below, so Apply never sets their mask bits.
        var decalCount = Math.Min(decals.Count, 4);
        
        // Zeroing the layers first means a slot whose decal is missing or has no Texture2D matches
        // no layer in Apply.
        Array.Clear(m_decalLayers, 0, m_decalLayers.Length);
        for (var i = 0; i < decalCount; i++)
        {
            var decal = decals[i];
            UpdateDecalData(in decal,
                out m_decalMatrix[i],
                ref m_decalTextures[i],
                ref m_decalGradient[i],
                PaintPatternProperties.DecalId[i],
                PaintPatternProperties.DecalGradientId[i],
                ref m_decalLayers[i],
                ref m_decalCutoffOverlayWrapXY[i],
                ref m_gradientTransforms[i]);
        }
    }

    private void UpdateDecalData(in PaintDecal decal,
        out Matrix4x4 matrix,
        ref Texture2D decalTexture,
        ref Texture2D gradientTexture,
        int decalId,
        int decalGradientId,
        ref PaintDecalLayer layers,
        ref Vector4 decalCutoffOverlayWrapXY,
        ref Vector4 decalGradientTransform)
    {
        // The matrix is computed even when the decal has no usable texture. Its layers then stay
        // zero, so the matrix goes unused.
        decal.CalculateMatrix(out matrix);

        if (decal.TextureResource != null)
        {
            if (decal.TextureResource.Resource is Texture2D texture)
            {
                UpdateDecalGradient(in decal, ref gradientTexture);
                
                decalTexture = texture;
                // The cutoff is stored as a cosine, so 60 degrees becomes 0.5 and 90 degrees
                // becomes 0.
                decalCutoffOverlayWrapXY.x = Mathf.Cos(decal.CutoffAngle * Mathf.Deg2Rad);
                decalCutoffOverlayWrapXY.y = decal.Overlay;
                decalCutoffOverlayWrapXY.z = decal.Wrap.x;
                decalCutoffOverlayWrapXY.w = decal.Wrap.y;
                
                // Sine and cosine of the rotation, scaled. A rotation of 90 with scale 2 gives x =
                // 2 and y about 0.
                decalGradientTransform.x = Mathf.Sin(decal.GradientRotation * Mathf.Deg2Rad) * decal.GradientScale;
                decalGradientTransform.y = Mathf.Cos(decal.GradientRotation * Mathf.Deg2Rad) * decal.GradientScale;
                decalGradientTransform.z = decal.GradientPosition;
                decalGradientTransform.w = 0;
                
                layers = decal.Layers;
            }
        }

    }

    /// <summary>
    /// Shared scratch buffers across all instances, reused on each call instead of allocating.
    /// </summary>
    private static Color[] m_tmpPixels = new Color[16 * 16];
    private static Matrix4x4[] m_tmpMatrix = new Matrix4x4[4];
    private static List<Material> m_tmpMaterials = new List<Material>(8);

    /// <summary>
    /// Builds a bit mask of matching slots. With slot layers A, B, A|B, none and layer A, bits 0
    /// and 2 are set, giving mask 5. Matrices in m_tmpMatrix for unset bits keep whatever an
    /// earlier call left there.
    /// </summary>
    public void Apply(Renderer renderer, in Matrix4x4 rendererToRoot, PaintDecalLayer layer)
    {
        int decalMask = 0;
        for (int i = 0; i < m_decalLayers.Length; i++)
        {
            if ((m_decalLayers[i] & layer) != 0)
            {
                decalMask |= 1 << i;
                m_tmpMatrix[i] = (m_decalMatrix[i] * rendererToRoot);
            }
        }
        Matrix4x4 colorTransform = (m_coatingMatrix * rendererToRoot);
        
        ApplyMaterial(renderer, decalMask, in colorTransform, m_tmpMatrix);
    }

    /// <summary>
    /// Puts fixed defaults back on shared materials, but only those whose name ends in
    /// "(Instance)", which is the suffix Unity gives per-renderer material copies.
    /// </summary>
    public static void Reset(Renderer renderer)
    {
        using (m_tmpMaterials.Temporary())
        {
            renderer.GetSharedMaterials(m_tmpMaterials);
            foreach (var p in m_tmpMaterials)
            {
                if (!p.name.EndsWith("(Instance)", StringComparison.Ordinal))
                    continue;
                
                p.SetFloat(PaintPatternProperties.TargetHueRangeId, 0.03f);
                p.SetTexture(PaintPatternProperties.ColorLookupId, Texture2D.redTexture);
                p.SetInt(PaintPatternProperties.DecalMaskId, 0);
            }
        }
    }

    private void ApplyMaterial(Renderer renderer, int mask, in Matrix4x4 colorTransform, Matrix4x4[] decalTransforms)
    {
        // Temporary scopes the reuse of the shared list for the length of this block.
        using (m_tmpMaterials.Temporary())
        {
            // GetMaterials yields the renderer's own material instances rather than the shared
            // assets, so the values written below affect this renderer only.
            renderer.GetMaterials(m_tmpMaterials);
            
            foreach (var p in m_tmpMaterials)
            {
                ApplyMaterialProperties(p, mask, in colorTransform, decalTransforms);
            }
        }
    }

    private void ApplyMaterialProperties(MaterialPropertyBlock block, int mask, in Matrix4x4 colorTransform, Matrix4x4[] decalTransforms)
    {
        block.SetFloat(PaintPatternProperties.TargetHueRangeId, m_hueRange);
        block.SetTexture(PaintPatternProperties.ColorLookupId, m_coatingTexture);
        block.SetMatrix(PaintPatternProperties.ColorTransformId, colorTransform);
        block.SetInt(PaintPatternProperties.DecalMaskId, mask);
        block.SetMatrixArray(PaintPatternProperties.DecalTransformId, decalTransforms);
        block.SetVectorArray(PaintPatternProperties.DecalCutoffOverlayWrapXYId, m_decalCutoffOverlayWrapXY);
        block.SetVectorArray(PaintPatternProperties.DecalGradientTransformId, m_gradientTransforms);
        // Decal and gradient textures are bound only for slots set in the mask.
        for (int i = 0; i < 4; i++)
        {
            int b = 1 << i;
            if ((mask & b) != 0)
            {
                block.SetTexture(PaintPatternProperties.DecalId[i], m_decalTextures[i]);
                block.SetTexture(PaintPatternProperties.DecalGradientId[i], m_decalGradient[i]);
            }
        }

        LoadTexelSize(m_decalTextures, m_tmpTexelSize);
        block.SetVectorArray(PaintPatternProperties.DecalTexelSizeId, m_tmpTexelSize);
    }
    
    /// <summary>
    /// Writes the same set of values as the MaterialPropertyBlock overload, but directly onto the
    /// material.
    /// </summary>
    private void ApplyMaterialProperties(Material material, int mask, in Matrix4x4 colorTransform, Matrix4x4[] decalTransforms)
    {
        material.SetFloat(PaintPatternProperties.TargetHueRangeId, m_hueRange);
        material.SetTexture(PaintPatternProperties.ColorLookupId, m_coatingTexture);
        material.SetMatrix(PaintPatternProperties.ColorTransformId, colorTransform);
        material.SetInt(PaintPatternProperties.DecalMaskId, mask);
        material.SetMatrixArray(PaintPatternProperties.DecalTransformId, decalTransforms);
        material.SetVectorArray(PaintPatternProperties.DecalCutoffOverlayWrapXYId, m_decalCutoffOverlayWrapXY);
        material.SetVectorArray(PaintPatternProperties.DecalGradientTransformId, m_gradientTransforms);
        for (int i = 0; i < 4; i++)
        {
            int b = 1 << i;
            if ((mask & b) != 0)
            {
                material.SetTexture(PaintPatternProperties.DecalId[i], m_decalTextures[i]);
                material.SetTexture(PaintPatternProperties.DecalGradientId[i], m_decalGradient[i]);
            }
        }

        // Texel sizes for all four slots are packed two per vector, whether or not their mask bits
        // are set.
        LoadTexelSize(m_decalTextures, m_tmpTexelSize);
        material.SetVectorArray(PaintPatternProperties.DecalTexelSizeId, m_tmpTexelSize);
    }

    private static Vector4[] m_tmpTexelSize = new Vector4[2];
    
    /// <summary>
    /// A 256x128 texture in slot 0 gives (1/256, 1/128) in the first two components of
    /// texelSizes[0]. Empty slots give zeros.
    /// </summary>
    private void LoadTexelSize(Texture2D[] textures, Vector4[] texelSizes)
    {
        var a = textures[0] != null ? textures[0].texelSize : new Vector2();
        var b = textures[1] != null ? textures[1].texelSize : new Vector2();
        var c = textures[2] != null ? textures[2].texelSize : new Vector2();
        var d = textures[3] != null ? textures[3].texelSize : new Vector2();
        
        texelSizes[0] = new Vector4(a.x, a.y, b.x, b.y);
        texelSizes[1] = new Vector4(c.x, c.y, d.x, d.y);
    }

    /// <summary>
    /// Writes the gradient as a one-row texture with one texel per colour. An empty gradient leaves
    /// the texture, and any earlier contents, untouched.
    /// </summary>
    public static void UpdateDecalGradient(in PaintDecal decal, ref Texture2D texture)
    {
        if (decal.Gradient.Length > 0)
        {
            int width = decal.Gradient.Length;
            if (texture == null)
            {
                texture = new Texture2D(width, 1, TextureFormat.RGBAHalf, false);
                texture.name = "PaintDecalGradient";
            }
            else if (texture.width != width)
            {
                // Reinitialize resizes in place so the same texture object stays bound to the
                // materials.
                texture.Reinitialize(width, 1);
            }

            texture.SetPixels(decal.Gradient);
            texture.Apply();
        }
    }
    
    public static void UpdateCoatingGradient(in PaintCoating coating, ref Texture2D texture)
    {
        // The returned size says how many of the scratch pixels hold data. The array is passed by
        // ref, so GetPixels may replace it.
        Vector2I size = coating.Color.GetPixels(ref m_tmpPixels);
        // An empty colour source falls back to one black texel, so the lookup texture always
        // exists.
        if (size.x * size.y == 0)
        {
            size = Vector2I.One;
            m_tmpPixels[0] = Color.black;
        }
        
        if (texture == null)
        {
            // The final argument creates the texture as linear, so colour values are read without
            // sRGB conversion.
            texture = new Texture2D(size.x, size.y, TextureFormat.RGBAHalf, false, true);
            texture.name = "PaintCoatingGradient";
        }
        else if (texture.width != size.x || texture.height != size.y)
        {
            texture.Reinitialize(size.x, size.y);
        }

        // Bilinear filtering blends neighbouring colours for a smooth gradient. Point filtering
        // keeps hard bands between them.
        texture.filterMode = coating.Gradient ? FilterMode.Bilinear : FilterMode.Point;
        texture.wrapModeU = coating.WrapX;
        texture.wrapModeV = coating.WrapY;
        texture.SetPixels(m_tmpPixels);
        texture.Apply();
    }

    /// <summary>
    /// Puts the given textures straight into the fields. A later Dispose destroys the coating and
    /// gradient textures set here.
    /// </summary>
    public static void SetDebugTextures(PaintPatternRuntime runtime,
        Texture2D coating,
        Texture2D decals,
        Texture2D decalGradients)
    {
        runtime.m_coatingTexture = coating;
        ArrayHelper.Fill(runtime.m_decalTextures, decals);
        ArrayHelper.Fill(runtime.m_decalGradient, decalGradients);
    }
}
