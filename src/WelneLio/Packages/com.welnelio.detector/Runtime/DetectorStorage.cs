/*
 * Keeps one static set of detectors per evaluator type and runs their detection as a chain of jobs
 * through DetectorSystem. Adds, removes and updates go into a deferred queue. That queue is
 * applied only when no job is running: either once it holds 256 entries, or when results are
 * fetched. ScheduleDetection snapshots detector transforms, runs the DetectorJobs pipeline against
 * TargetStorage, and batches the resulting ray or sphere casts into the hit buffer. TryGetTargets
 * reads per-detector slices of the last fetched results.
 */
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;

public static class DetectorStorage<TEvaluator> where TEvaluator : unmanaged, IDetectorEvaluator
{
	/// <summary>
	/// The number of queued changes at which an Add, Remove or Update applies the queue itself. It
	/// is also the default batch size.
	/// </summary>
	public const int QueueThreshold = 256;

	/// <summary>
	/// Read once per scheduling pass, so a change takes effect on the next pass.
	/// </summary>
	public static bool UseSphereCasts = false;

	public static int BatchSize = QueueThreshold;

	/// <summary>
	/// Cap on casts kept per detector. It also sizes the command and hit buffers, so with zero
	/// every casting pair is marked CastLimitExceeded.
	/// </summary>
	public static int MaxCastsPerDetector;

	private static DeferredStorage<DetectorStorageData<TEvaluator>, DetectorData<TEvaluator>> m_storage;

	/// <summary>
	/// Handle of the last scheduled pipeline. It must complete before the storage or its results
	/// are touched.
	/// </summary>
	private static JobHandle m_dependency;

	/// <summary>
	/// Incremented once per scheduling pass, and the pre-increment value is stamped on that pass's
	/// results.
	/// </summary>
	private static int m_version;

	public static JobHandle Dependency => m_dependency;

	public static int CurrentVersion => m_version;

	public static int TotalTargets => m_storage.Data.CurrentResults.Targets.Length;

	static DetectorStorage()
	{
		m_storage = new DeferredStorage<DetectorStorageData<TEvaluator>, DetectorData<TEvaluator>>(new DetectorStorageData<TEvaluator>(1024), 256);
		// Forces the evaluator type's static constructor to run now.
		RuntimeHelpers.RunClassConstructor(typeof(TEvaluator).TypeHandle);
		DetectorSystem.DetectorJobs.Add(ScheduleDetection);
		// Running jobs are completed before a domain reload, so the native data can be disposed
		// while no job reads it.
		EditorUtils.OnBeforeDomainReload(delegate
		{
			m_dependency.Complete();
			m_storage.Data.Dispose();
		});
	}

	public static RemapTable.Handle Add(DetectorData<TEvaluator> data)
	{
		RemapTable.Handle result = m_storage.Add(data);
		TryProcessQueue();
		return result;
	}

	public static void Remove(RemapTable.Handle handle)
	{
		m_storage.Remove(handle);
		TryProcessQueue();
	}

	public static void Update(RemapTable.Handle handle, DetectorData<TEvaluator> data)
	{
		m_storage.Update(handle, data);
		TryProcessQueue();
	}

	public static bool Contains(RemapTable.Handle handle)
	{
		if (handle.IsValid)
		{
			return m_storage.GetSlot(handle) >= 0;
		}
		return false;
	}

	private static void TryProcessQueue()
	{
		// The queue is applied only when no job is running, so detector arrays never change under
		// a job. Otherwise the changes wait for the next fetch.
		if (m_storage.QueueSize >= 256 && m_dependency.IsCompleted)
		{
			m_dependency.Complete();
			m_storage.Apply();
		}
	}

	public static int CalculateTotalRaycastCount()
	{
		int count = 0;
		for (int i = 0; i < m_storage.Data.Count; i++)
		{
			count += m_storage.Data.CurrentResults.DetectorInfo[i].CastCount;
		}
		return count;
	}

	public static bool TryGetTargets(RemapTable.Handle detectorHandle, out NativeArray<DetectorJobs.TargetPair> pairs, out NativeArray<RaycastHit> raycasts)
	{
		return TryGetTargets(detectorHandle, out var _, out pairs, out raycasts);
	}

	public static bool TryGetTargets(RemapTable.Handle detectorHandle, out Unity.Mathematics.float3 detectorPosition, out NativeArray<DetectorJobs.TargetPair> pairs, out NativeArray<RaycastHit> raycasts)
	{
		if (detectorHandle.IsValid)
		{
			int slot = m_storage.GetSlot(detectorHandle);
			if (slot >= 0)
			{
				// Pairs come back sorted by ascending metric. A pair's CastIndex, when not
				// negative, indexes the raycasts slice, which stays default when the detector kept
				// no casts.
				DetectorJobs.DetectorInfo detectorInfo = m_storage.Data.CurrentResults.DetectorInfo[slot];
				detectorPosition = detectorInfo.Position;
				pairs = m_storage.Data.CurrentResults.Targets.AsArray().GetSubArray(detectorInfo.TargetOffset, detectorInfo.TargetCount);
				raycasts = ((detectorInfo.CastCount > 0) ? m_storage.Data.CurrentResults.RaycastHits.GetSubArray(detectorInfo.CastOffset, detectorInfo.CastCount) : default(NativeArray<RaycastHit>));
				return true;
			}
		}
		detectorPosition = default(Unity.Mathematics.float3);
		pairs = default(NativeArray<DetectorJobs.TargetPair>);
		raycasts = default(NativeArray<RaycastHit>);
		return false;
	}

	public static void TryFetchData()
	{
		if (m_dependency.IsCompleted)
		{
			FetchData();
		}
	}

	private static void FetchData()
	{
		// Completing first keeps the queue apply and FetchJobData from overlapping a running job.
		m_dependency.Complete();
		m_storage.Apply();
		m_storage.Data.FetchJobData();
	}

	private static JobHandle ScheduleDetection(JobHandle handle)
	{
		TargetStorageData data = TargetStorage.Data;
		// With no targets or no detectors nothing is scheduled, and the incoming handle is
		// returned unchanged. FetchData runs before the detector count is checked, so queued
		// additions are already counted.
		if (data.Count == 0)
		{
			return handle;
		}
		FetchData();
		if (m_storage.Data.Count == 0)
		{
			return handle;
		}
		ref DetectorStorageData<TEvaluator> data2 = ref m_storage.Data;
		data2.JobResults.Version = m_version++;
		// Reserves room for the cap's worth of hits per detector, matching the size of the command
		// array below.
		data2.JobResults.ReserveRaycastHits(data2.Count * MaxCastsPerDetector);
		bool useSphereCasts = UseSphereCasts;
		// Each stream has one index per detector: this one holds the pairs and the next one holds
		// the casts.
		NativeStream nativeStream = new NativeStream(data2.Count, Allocator.TempJob);
		NativeStream nativeStream2 = new NativeStream(data2.Count, Allocator.TempJob);
		DetectorStorageBuildJob jobData = new DetectorStorageBuildJob
		{
			Results = data2.Transforms
		};
		// Transforms are copied out first, and detection waits on this job and on the caller's
		// handle.
		JobHandle dependsOn = jobData.ScheduleReadOnly(data2.TransformComponents, BatchSize);
		DetectorJobs.FindTargetsJob<TEvaluator> jobData2 = new DetectorJobs.FindTargetsJob<TEvaluator>
		{
			Evaluators = data2.Evaluators,
			DetectorTransforms = data2.Transforms,
			TargetTransforms = data.Transforms,
			TargetSettings = data.Settings,
			TargetCount = data.Count,
			DetectorInfo = data2.JobResults.DetectorInfo,
			Results = nativeStream.AsWriter(),
			Casts = nativeStream2.AsWriter()
		};
		dependsOn = jobData2.Schedule(data2.Count, 1, JobHandle.CombineDependencies(dependsOn, handle));
		DetectorJobs.UpdateOffsets jobData3 = new DetectorJobs.UpdateOffsets
		{
			DetectorCount = data2.Count,
			RaycastCountPerDetector = MaxCastsPerDetector,
			DetectorInfo = data2.JobResults.DetectorInfo,
			Results = data2.JobResults.Targets
		};
		// Runs on a single thread because the offsets are a running sum over all detectors.
		dependsOn = jobData3.Schedule(dependsOn);
		if (useSphereCasts)
		{
			DetectorJobs.GatherStream<SpherecastCommand, DetectorCast.Converter> jobData4 = new DetectorJobs.GatherStream<SpherecastCommand, DetectorCast.Converter>
			{
				RaycastCountPerDetector = MaxCastsPerDetector,
				TargetPairStream = nativeStream.AsReader(),
				CastStream = nativeStream2.AsReader(),
				Results = data2.JobResults.Targets.AsDeferredJobArray(),
				DetectorInfo = data2.JobResults.DetectorInfo,
				Casts = new NativeArray<SpherecastCommand>(data2.Count * MaxCastsPerDetector, Allocator.TempJob)
			};
			dependsOn = jobData4.Schedule(data2.Count, 1, dependsOn);
			// The streams are freed once gathering ends, but the commands are freed only after the
			// cast batch has read them. The stored handle covers all three.
			JobHandle dependsOn2 = nativeStream.Dispose(dependsOn);
			JobHandle dependsOn3 = nativeStream2.Dispose(dependsOn);
			dependsOn = SpherecastCommand.ScheduleBatch(jobData4.Casts, data2.JobResults.RaycastHits, 128, dependsOn);
			dependsOn = JobHandle.CombineDependencies(dependsOn2, dependsOn3, jobData4.Casts.Dispose(dependsOn));
		}
		else
		{
			DetectorJobs.GatherStream<RaycastCommand, DetectorCast.Converter> jobData5 = new DetectorJobs.GatherStream<RaycastCommand, DetectorCast.Converter>
			{
				RaycastCountPerDetector = MaxCastsPerDetector,
				TargetPairStream = nativeStream.AsReader(),
				CastStream = nativeStream2.AsReader(),
				Results = data2.JobResults.Targets.AsDeferredJobArray(),
				DetectorInfo = data2.JobResults.DetectorInfo,
				Casts = new NativeArray<RaycastCommand>(data2.Count * MaxCastsPerDetector, Allocator.TempJob)
			};
			dependsOn = jobData5.Schedule(data2.Count, 1, dependsOn);
			JobHandle dependsOn4 = nativeStream.Dispose(dependsOn);
			JobHandle dependsOn5 = nativeStream2.Dispose(dependsOn);
			dependsOn = RaycastCommand.ScheduleBatch(jobData5.Casts, data2.JobResults.RaycastHits, 128, dependsOn);
			dependsOn = JobHandle.CombineDependencies(dependsOn4, dependsOn5, jobData5.Casts.Dispose(dependsOn));
		}
		m_dependency = dependsOn;
		return m_dependency;
	}
}

/// <summary>
/// Copies each transform into DetectorTransform at its index in the TransformAccessArray, giving
/// FindTargetsJob a read-only snapshot indexed by detector.
/// </summary>
[BurstCompile]
internal struct DetectorStorageBuildJob : IJobParallelForTransform
{
	[WriteOnly]
	public NativeArray<DetectorTransform> Results;

	public void Execute(int index, TransformAccess transform)
	{
		Results[index] = new DetectorTransform(transform);
	}
}
