/*
 * Runs the registered detector job schedulers once per frame from the Update player loop stage.
 * Each frame it waits for the previous frame's combined jobs and schedules the target transform
 * update. It then passes that handle to every scheduler as its dependency and keeps the combined
 * result in Dependency.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine.Jobs;
using UnityEngine.LowLevel;
using UnityEngine.PlayerLoop;

public static class DetectorSystem
{
	private static JobHandle m_dependency;

	public static bool RunSynchronously = false;

	public static List<Func<JobHandle, JobHandle>> DetectorJobs = new List<Func<JobHandle, JobHandle>>(4);

	public static JobHandle Dependency => m_dependency;

	static DetectorSystem()
	{
		PlayerLoopRegistry.Register<Update>(typeof(DetectorSystem), OnPlayerLoopUpdate, -1);
	}

	private static void OnPlayerLoopUpdate()
	{
		if (DetectorJobs.Count != 0)
		{
			// Completes last frame's jobs before new ones are scheduled.
			m_dependency.Complete();
			JobHandle handle = TargetStorage.ScheduleUpdateTransforms();
			NativeArray<JobHandle> nativeArray = new NativeArray<JobHandle>(DetectorJobs.Count, Allocator.Temp);
			for (int i = 0; i < DetectorJobs.Count; i++)
			{
				nativeArray[i] = DetectorJobs[i](handle);
			}
			m_dependency = JobHandle.CombineDependencies(nativeArray);
			nativeArray.Dispose();
			if (RunSynchronously)
			{
				// Forces this frame's jobs to finish before the update returns.
				m_dependency.Complete();
			}
		}
	}
}
