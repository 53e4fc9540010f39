using UnityEngine;

/// <summary>
/// Element of an island timeline that is driven by one curve over the state's normalized time.
/// </summary>
public interface ICurveElement
{
    AnimationCurve Curve { get; }
}
