/// <summary>
/// Per-detector filter run in the detection job over every target of the detector's <see cref="TeamMask"/>:
/// whether the target counts, its metric (lower is better) and the cast that checks it is visible (Distance 0: no cast).
/// </summary>
public interface IDetectorEvaluator
{
    TeamMask TeamMask { get; }
    bool Evaluate(DetectorTransform detector, TargetTransform target, TargetSettings targetSettings, out float metric, out DetectorCast cast);
}
