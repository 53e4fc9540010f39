using UnityEngine;

// Keeps the component with the lowest metric among those included: by default the distance of its transform
// to ClosestTo, or a metric given by the caller.
public struct ClosestHelper<T> where T : Component
{
    public Vector3 ClosestTo;
    public T Result;
    public float ResultMetric;

    public ClosestHelper(Vector3 closestTo)
    {
        ClosestTo = closestTo;
        Result = null;
        ResultMetric = float.MaxValue;
    }

    public float GetMetric(T item) => Vector3.Distance(item.transform.position, ClosestTo);

    // True when the item would be closer than the result so far.
    public bool CanInclude(T item) => item != null && GetMetric(item) < ResultMetric;

    public bool CanInclude<TMetric>(T item, TMetric metric, out float score) where TMetric : ClosestHelperExtensions.IMetric<T>
    {
        score = item != null ? metric.Eval(item) : float.MaxValue;
        return score < ResultMetric;
    }

    // Takes the item as the result when it is closer; true when it did.
    public bool Include(T item) => item != null && Include(item, GetMetric(item));

    public bool Include<TMetric>(T item, TMetric metric) where TMetric : ClosestHelperExtensions.IMetric<T> => item != null && Include(item, metric.Eval(item));

    public bool Include(T item, float metric)
    {
        if (item == null || metric >= ResultMetric) return false;
        Result = item;
        ResultMetric = metric;
        return true;
    }
}

public static class ClosestHelperExtensions
{
    // Metric of an item for ClosestHelper (lower is closer).
    public interface IMetric<in T>
    {
        float Eval(T item);
    }
}
