/*
 * Writes the grass dust settings into two global shader properties while a matching camera
 * renders, and zeros both afterwards.
 */
using UnityEngine;

/// <summary>
/// Enables/disables dust effect required for the grass
/// </summary>
[ExecuteInEditMode]
public class DustGrassEffect : DustEffect
{
    #region Private Fields
    [Range(0, 1)]
    public float Scale = 0f;
    [Range(0, 1)]
    public float VerticalOffset = 0f;
    [Range(0, 1)]
    public float DustAmount = 0f;

    [ColorUsage(hdr:true, showAlpha:true)]
    public Color Color;

    [Range(0, 1)]
    public float Unused = 0.5f;
    #endregion

    #region Public Static Fields
    public static readonly int GlobalDustGrassParams = Shader.PropertyToID("GlobalDustGrassParams");
    public static readonly int GlobalDustGrassParamsColor = Shader.PropertyToID("GlobalDustGrassParamsColor"); 
    #endregion

    #region Main Methods
    protected override void ApplyEffect(bool enabled)
    {
        // Vector channels are x=Scale, y=VerticalOffset, z=DustAmount and w=Unused. The shader
        // reads them by position, so the order must not change.
        Shader.SetGlobalVector(GlobalDustGrassParams, enabled ? new Vector4(Scale, VerticalOffset, DustAmount, Unused) : Vector4.zero);
        Shader.SetGlobalColor(GlobalDustGrassParamsColor, enabled ? Color : default); 
    }
    #endregion
}
