/*
 * Holds one set of detector results in persistent native memory: per-detector info indexed by
 * slot, a growable list of detector-target pairs, and a raycast hit buffer that is created on
 * demand. A Version number lets callers tell a newer set from an older one.
 */
using System;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

public struct DetectorResultData : IDisposable
{
	public NativeArray<DetectorJobs.DetectorInfo> DetectorInfo;

	public NativeList<DetectorJobs.TargetPair> Targets;

	public NativeArray<RaycastHit> RaycastHits;

	public int Version;

	/// <summary>
	/// Keyed on Targets because RaycastHits stays uncreated until ReserveRaycastHits is first
	/// called.
	/// </summary>
	public bool IsCreated => Targets.IsCreated;

	public DetectorResultData(int detectorCount)
	{
		// The memory is uninitialized, so each slot must be written through Add before its
		// contents are read.
		DetectorInfo = new NativeArray<DetectorJobs.DetectorInfo>(detectorCount, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
		Targets = new NativeList<DetectorJobs.TargetPair>(0, Allocator.Persistent);
		RaycastHits = default(NativeArray<RaycastHit>);
		Version = 0;
	}

	public void Dispose()
	{
		DetectorInfo.Dispose();
		Targets.Dispose();
		RaycastHits.Dispose();
	}

	public void Add(int slot)
	{
		DetectorInfo[slot] = default(DetectorJobs.DetectorInfo);
	}

	public void Resize(int detectorCount)
	{
		NativeArrayExtensions.Resize(ref DetectorInfo, detectorCount, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
	}

	public void RemoveAtSwapBack(int removedSlot, int lastSlot)
	{
		// Only copies the last slot down. The array keeps its length, and the caller tracks the
		// live count.
		DetectorInfo[removedSlot] = DetectorInfo[lastSlot];
	}

	/// <summary>
	/// Only grows: a smaller request keeps the existing buffer, and old hits are not copied when it
	/// is replaced.
	/// </summary>
	public void ReserveRaycastHits(int raycastHitCapacity)
	{
		if (!RaycastHits.IsCreated)
		{
			RaycastHits = new NativeArray<RaycastHit>(raycastHitCapacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
		}
		else if (RaycastHits.Length < raycastHitCapacity)
		{
			RaycastHits.Dispose();
			RaycastHits = new NativeArray<RaycastHit>(raycastHitCapacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
		}
	}
}
