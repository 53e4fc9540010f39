using UnityEngine;

/// <summary> Shared curves over time 0..1 and curve helpers. Shared curves are read only: clone one to edit it. </summary>
public static class AnimationCurves
{
    /// <summary> -cos over one period: -1 at 0 and 1, 1 at 0.5. </summary>
    public static readonly AnimationCurve MinusCos = new AnimationCurve(new Keyframe(0f, -1f), new Keyframe(0.5f, 1f), new Keyframe(1f, -1f));
    /// <summary> 0 up to 1 at 0.5 and back to 0, in straight lines. </summary>
    public static readonly AnimationCurve Triangle = new AnimationCurve(new Keyframe(0f, 0f, 2f, 2f), new Keyframe(0.5f, 1f, 2f, -2f), new Keyframe(1f, 0f, -2f, -2f));
    public static readonly AnimationCurve EaseInOut = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    /// <summary> 0 all along. </summary>
    public static readonly AnimationCurve Constant = AnimationCurve.Constant(0f, 1f, 0f);

    public static AnimationCurve Clone(AnimationCurve curve) =>
        new AnimationCurve(curve.keys) { preWrapMode = curve.preWrapMode, postWrapMode = curve.postWrapMode };

    /// <summary> Time of the last key, or the default when the curve has no keys. </summary>
    public static float LastKeyTime(this AnimationCurve curve, float defaultTime = 0f) =>
        curve.length > 0 ? curve[curve.length - 1].time : defaultTime;
}
