/*
 * Writes tree dust settings into two global shader vectors while a matching camera renders, and
 * zeros both afterwards.
 */
using UnityEngine;

/// <summary>
/// Enables dust effect required for the tree
/// </summary>
[ExecuteInEditMode]
public class DustTreeEffect : DustEffect
{
    #region Private Fields
    [Tooltip("Microdust is applied from every direction")]
    [Range(0, 1)]
    public float MicrodustAmount = 0f;
    [Tooltip("Dust is applied from top")]
    [Range(0, 1)]
    public float DustAmount = 0f;
    [Tooltip("Color of the dust and microdust")]
    [Range(0, 1)]
    public float Color = 0.5f;
    [Tooltip("Size of the leaves")]
    [Range(0, 1)]
    public float LeafScale = 0f;
    [Tooltip("Variation in the amount of dust")]
    [Range(0, 1)]
    public float DustAmountVariation = 0f;
    [Tooltip("Leaf size variation")]
    [Range(0, 1)]
    public float LeafScaleVariation = 0f;
    [Tooltip("Variation in dust color")]
    [Range(0, 1)]
    public float ColorVariation = 0f;
    [Tooltip("Determined range of top direction for dust")]
    [Range(0, 1)]
    public float SlopeScaling = 0f; 
    #endregion

    #region Public Static Fields
    public static readonly int GlobalDustTreeParams = Shader.PropertyToID("GlobalDustTreeParams");
    public static readonly int GlobalDustTreeVariation = Shader.PropertyToID("GlobalDustTreeVariation"); 
    #endregion

    #region Main Methods
    protected override void ApplyEffect(bool enabled)
    {
        // Channels are x=MicrodustAmount, y=DustAmount, z=Color and w=LeafScale.
        Shader.SetGlobalVector(GlobalDustTreeParams, enabled ? new Vector4(MicrodustAmount, DustAmount, Color, LeafScale) : Vector4.zero);
        // The channel order here differs from the field order: x=DustAmountVariation,
        // y=LeafScaleVariation, z=SlopeScaling, w=ColorVariation.
        Shader.SetGlobalVector(GlobalDustTreeVariation, enabled ? new Vector4(DustAmountVariation, LeafScaleVariation, SlopeScaling, ColorVariation) : Vector4.zero);
    }
    #endregion
}
