/*
 * Defines the shader property names used by paint materials, together with their integer IDs from
 * Shader.PropertyToID. The IDs are computed once at static initialization, so code can set
 * material properties by integer rather than hashing the name on every call. Each name field pairs
 * with the ID field of the same stem.
 */
using UnityEngine;

public static class PaintPatternProperties
{
	public static readonly string ColorLookupName = "_ColorLookup";
	public static readonly string ColorTransformName = "_ColorTransform";
	public static readonly string TargetHueRangeName = "_TargetHueRange";
	public static readonly string DecalMaskName = "_DecalMask";
	/// <summary>
	/// Four decal slots, with index i matching the same index in DecalId.
	/// </summary>
	public static readonly string[] DecalName = new string[] { "_Decal0", "_Decal1", "_Decal2", "_Decal3" };
	public static readonly string DecalTexelSizeName = "_Decal_TexelSize";
	/// <summary>
	/// Four gradient slots, matched by index to DecalGradientId and to the DecalName slots.
	/// </summary>
	public static readonly string[] DecalGradientName = new string[] { "_DecalGradient0", "_DecalGradient1", "_DecalGradient2", "_DecalGradient3" };
	public static readonly string DecalTransformName = "_DecalTransform";
	public static readonly string DecalCutoffOverlayWrapXYName = "_DecalCutoffOverlayWrapXY";
	public static readonly string DecalGradientTransformName = "_DecalGradientTransform";

	public static readonly int ColorLookupId = Shader.PropertyToID( ColorLookupName );
	public static readonly int ColorTransformId = Shader.PropertyToID( ColorTransformName );
	public static readonly int TargetHueRangeId = Shader.PropertyToID( TargetHueRangeName );
	public static readonly int DecalMaskId = Shader.PropertyToID( DecalMaskName );
	/// <summary>
	/// Built from DecalName in the same order, so a slot index means the same decal in both arrays.
	/// </summary>
	public static readonly int[] DecalId = new int[] { Shader.PropertyToID( DecalName[0] ), Shader.PropertyToID( DecalName[1] ), Shader.PropertyToID( DecalName[2] ), Shader.PropertyToID( DecalName[3] ) };
	public static readonly int DecalTexelSizeId = Shader.PropertyToID( DecalTexelSizeName );
	/// <summary>
	/// Same order as DecalGradientName, so both arrays need to stay the same length.
	/// </summary>
	public static readonly int[] DecalGradientId = new int[] { Shader.PropertyToID( DecalGradientName[0] ), Shader.PropertyToID( DecalGradientName[1] ), Shader.PropertyToID( DecalGradientName[2] ), Shader.PropertyToID( DecalGradientName[3] ) };
	public static readonly int DecalTransformId = Shader.PropertyToID( DecalTransformName );
	public static readonly int DecalCutoffOverlayWrapXYId = Shader.PropertyToID( DecalCutoffOverlayWrapXYName );
	public static readonly int DecalGradientTransformId = Shader.PropertyToID( DecalGradientTransformName );
}
