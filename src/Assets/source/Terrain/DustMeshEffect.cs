/*
 * Writes mesh dust settings into one of four global shader vectors, chosen by Level, while a
 * matching camera renders, and writes zero afterwards. Several components can each drive a
 * different level slot. Refresh clears every slot and then reapplies this component's own.
 */
using UnityEngine;

/// <summary>
/// A Dust effect enabler
/// </summary>
[ExecuteInEditMode]
public class DustMeshEffect : DustEffect
{
    #region Public Fields
    [Tooltip("Which level of dust is configured")]
    public DustLevel Level;
    [Tooltip("Microdust is applied from every direction")]
    [Range(0, 1)]
    public float MicrodustAmount = 0f;
    [Tooltip("Dust is applied from top")]
    [Range(0, 1)]
    public float DustAmount = 0f;
    [Tooltip("Color of the dust and microdust")]
    [Range(0, 1)]
    public float Color = 0.5f;
    [Tooltip("Smoothness of the dust applied from top")]
    [Range(0, 1)]
    public float DustSmoothness = 0f;
    [Tooltip("The slope at which the effect will be applied, higher values cover more steep slopes")]
    [Range(-1, 1)]
    public float Slope = 0f;
    #endregion

    #region Public Static Fields

    public static readonly int[] GlobalDustMeshParams =
    {
        Shader.PropertyToID("GlobalDustMeshParams0"),
        Shader.PropertyToID("GlobalDustMeshParams1"),
        Shader.PropertyToID("GlobalDustMeshParams2"),
        Shader.PropertyToID("GlobalDustMeshParams3")
    };
    #endregion

    #region Main Methods
    /// <summary>
    /// Refresh the dust amount made by DustMeshEffect, after level has been changed
    /// </summary>
    [Button(info: "Use when level is changed.")]
    public void Refresh()
    {
        // Clearing all four slots removes the value left in the previous slot after Level changes.
        // It also blanks slots owned by other components until their next pre-render.
        ApplyDust(0, Vector4.zero);
        ApplyDust(1, Vector4.zero);
        ApplyDust(2, Vector4.zero);
        ApplyDust(3, Vector4.zero);
        ApplyEffect(isActiveAndEnabled);
    }

    /// <summary>
    /// The level must be 0 to 3, or the array index throws.
    /// </summary>
    public static void ApplyDust(int level, Vector4 value)
    {
        Shader.SetGlobalVector(GlobalDustMeshParams[level], value);
    }

    protected override void ApplyEffect(bool enabled)
    {
        // Slope and smoothness are packed into one float. The integer part is Slope remapped from
        // -1..1 to 0..256, and the fraction is DustSmoothness times 0.999, which keeps it below 1.
        // For example, Slope 0 with smoothness 0.5 gives 128 + 0.4995 = 128.4995.
        float slopeValue = Mathf.Round((Slope * 0.5f + 0.5f) * 256f) + DustSmoothness * 0.999f;
        ApplyDust((int)Level, enabled ? new Vector4(MicrodustAmount, DustAmount, Color, slopeValue) : Vector4.zero);
    }
    #endregion

    public enum DustLevel
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
    }
}
