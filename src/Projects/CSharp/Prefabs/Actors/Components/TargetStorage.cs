using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Jobs;

/// <summary>
/// Native storage for <see cref="TargetData"/> allowing to schedule read-only transforms update jobs.
/// Add and Remove operations are not thread-safe. Be sure to Add, Update or Remove target before the jobs are scheduled.
/// </summary>
public static class TargetStorage
{
	public const int QueueThreshold = 256;

	public static int BatchSize = QueueThreshold;

	private static DeferredStorage<TargetStorageData, TargetData> m_storage = new DeferredStorage<TargetStorageData, TargetData>(new TargetStorageData(1024), QueueThreshold);

	private static JobHandle m_dependency;
	
	public static TargetStorageData Data => m_storage.Data;

	static TargetStorage()
	{
		EditorUtils.OnBeforeDomainReload(() =>
		{
			// complete the dependency, from now Jobs' data should not be accessed until next reload
			m_dependency.Complete();

			// dispose data and free allocated memory
			m_storage.Data.Dispose();
		});
	}
	
	public static RemapTable.Handle Add(TargetData data) 
	{
		var result = m_storage.Add(data);

		TryProcessQueue();

		return result;
	}

	public static void Remove(RemapTable.Handle handle)
	{
		m_storage.Remove(handle);

		TryProcessQueue();
	}

	public static void Update(RemapTable.Handle handle, TargetData data)
	{
		m_storage.Update(handle, data);

		TryProcessQueue();
	}

	public static JobHandle ScheduleUpdateTransforms()
	{
		if (m_dependency.IsCompleted)
		{
			// storage must not be modified until jobs are not completed, but the completion of previous jobs may assert
			// data changes. Processed queued changes.
			m_storage.Apply();

			var buildTargetDataJob = new BuildTargetDataJob
			{
				LocalOffsets = Data.LocalOffsets,
				Results = Data.Transforms
			};

			m_dependency = buildTargetDataJob.ScheduleReadOnly(Data.TransformComponents, BatchSize);
		}

		return m_dependency;
	}

	private static void TryProcessQueue()
	{
		if (m_storage.QueueSize >= QueueThreshold && m_dependency.IsCompleted)
		{
			// if queue is going to be processed, the storage's data must not be accessed by unfinished Jobs.
			m_dependency.Complete();

			// process add/remove/update queues
			m_storage.Apply();
		}
	}

	[BurstCompile]
	private struct BuildTargetDataJob : IJobParallelForTransform
	{
		[ReadOnly]
		public NativeArray<float3> LocalOffsets;

		[WriteOnly]
		public NativeArray<TargetTransform> Results;

		public void Execute(int index, TransformAccess transform)
		{
			Results[index] = new TargetTransform(transform, LocalOffsets[index]);
		}
	}
}
