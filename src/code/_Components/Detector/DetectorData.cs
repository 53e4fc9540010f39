using UnityEngine;

/// <summary>
/// What <see cref="DetectorStorage{TEvaluator}"/> keeps of a detector: its transform and its evaluator.
/// </summary>
public struct DetectorData<TEvaluator> where TEvaluator : unmanaged, IDetectorEvaluator
{
    public Transform Transform;
    public TEvaluator Evaluator;
}
