/*
 * A value handle to one detector entry in DetectorStorage for a given evaluator type. The default
 * value is invalid. The first Update adds an entry and stores the returned handle, later Updates
 * overwrite that entry, and Remove deletes it and reverts to default. Query methods forward the
 * stored handle to the storage.
 */
using Unity.Mathematics;
using UnityEngine;

public struct DetectorHandle<TEvaluator> where TEvaluator : unmanaged, IDetectorEvaluator
{
    private RemapTable.Handle m_handle;

    public RemapTable.Handle InternalHandle => m_handle;

    public bool IsValid => m_handle.IsValid;

    public void Update(in DetectorData<TEvaluator> detectorData)
    {
        // This covers both a freshly defaulted struct and one reset by Remove.
        if (!m_handle.IsValid)
        {
            m_handle = DetectorStorage<TEvaluator>.Add(detectorData);
            return;
        }

        DetectorStorage<TEvaluator>.Update(m_handle, detectorData);
    }

    public void Update(Transform transform, in TEvaluator evaluator)
    {
        Update(new DetectorData<TEvaluator>
        {
            Evaluator = evaluator,
            Transform = transform,
        });
    }

    public void Remove()
    {
        if (m_handle.IsValid)
        {
            DetectorStorage<TEvaluator>.Remove(m_handle);
            // Resetting to default makes IsValid false, so a later Update re-adds instead of
            // updating a removed slot. A second Remove does nothing.
            m_handle = default;
        }
    }

    public bool TryGetTargets(out float3 detectorPosition, out Unity.Collections.NativeArray<DetectorJobs.TargetPair> targets, out Unity.Collections.NativeArray<RaycastHit> raycasts)
    {
        return DetectorStorage<TEvaluator>.TryGetTargets(m_handle, out detectorPosition, out targets, out raycasts);
    }

    /// <summary>
    /// Performs the same query but does not report the detector position.
    /// </summary>
    public bool TryGetTargets(out Unity.Collections.NativeArray<DetectorJobs.TargetPair> targets, out Unity.Collections.NativeArray<RaycastHit> raycasts)
    {
        return DetectorStorage<TEvaluator>.TryGetTargets(m_handle, out targets, out raycasts);
    }
}
