/*
 * Finds, for each detector, the targets its evaluator accepts, then flattens them into one sorted
 * buffer and a capped set of cast commands. FindTargetsJob runs once per detector. It writes pairs
 * and casts into that detector's NativeStream index and counts both in DetectorInfo. UpdateOffsets
 * then turns those counts into prefix-sum offsets in one pass and sizes the result list.
 * GatherStream runs per detector after that: it copies each stream slice to its offset, sorts it
 * by metric and converts casts to commands, dropping any casts past the cap.
 */
using System;
using Internals;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

public static class DetectorJobs
{
	/// <summary>
	/// One accepted target of one detector. CastIndex is the position of its cast within that
	/// detector's cast slice, or one of the two negative markers below.
	/// </summary>
	public struct TargetPair : IComparable<TargetPair>
	{
		public const int CastNotRequired = -1;

		public const int CastLimitExceeded = -2;

		public int CastIndex;

		public float Metric;

		public int TargetInstanceId;

		public float3 TargetPosition;

		/// <summary>
		/// Resolves the stored instance id back to an object. The as-cast yields null when the
		/// object found is not a Component.
		/// </summary>
		public Component Target => UnityEngineUtility.FindObjectByInstanceId(TargetInstanceId) as Component;

		/// <summary>
		/// Sorts ascending by Metric, so the Sort in GatherStream puts the smallest metric first,
		/// and those pairs are the first to keep a cast when the cap is hit.
		/// </summary>
		public int CompareTo(TargetPair other)
		{
			return Metric.CompareTo(other.Metric);
		}
	}

	[BurstCompile]
	public struct FindTargetsJob<TEvaluator> : IJobParallelFor where TEvaluator : unmanaged, IDetectorEvaluator
	{
		[ReadOnly]
		public NativeArray<DetectorTransform> DetectorTransforms;

		[ReadOnly]
		public NativeArray<TEvaluator> Evaluators;

		[ReadOnly]
		public NativeArray<TargetTransform> TargetTransforms;

		[ReadOnly]
		public NativeArray<TargetSettings> TargetSettings;

		[ReadOnly]
		public int TargetCount;

		[WriteOnly]
		public NativeStream.Writer Results;

		[WriteOnly]
		public NativeStream.Writer Casts;

		[WriteOnly]
		public NativeArray<DetectorInfo> DetectorInfo;

		public void Execute(int detectorIndex)
		{
			DetectorTransform detectorTransform = DetectorTransforms[detectorIndex];
			TEvaluator evaluator = Evaluators[detectorIndex];
			DetectorInfo detectorInfo = default(DetectorInfo);
			detectorInfo.Position = detectorTransform.Position;
			NativeStream.Writer resultsWriter = Results;
			// Each detector writes only to the stream index equal to its own index, which is why
			// the streams are created with one index per detector.
			resultsWriter.BeginForEachIndex(detectorIndex);
			NativeStream.Writer castsWriter = Casts;
			castsWriter.BeginForEachIndex(detectorIndex);
			int i = 0;
			for (int targetCount = TargetCount; i < targetCount; i++)
			{
				TargetTransform from = TargetTransforms[i];
				TargetSettings to = TargetSettings[i];
				// A target counts only if its team is in the mask and the evaluator accepts it;
				// the evaluator also returns the metric and a cast.
				if (evaluator.TeamMask.Contains(to.TeamId) && evaluator.Evaluate(detectorTransform, from, to, out var metric, out var cast))
				{
					TargetPair value = default(TargetPair);
					value.CastIndex = -1;
					value.Metric = metric;
					value.TargetInstanceId = to.InstanceId;
					value.TargetPosition = from.Position;
					// A cast distance of zero or less means no cast is needed. Otherwise CastIndex
					// is the cast's position in this detector's stream, so the third cast written
					// gets 2.
					if (cast.Distance > 0f)
					{
						castsWriter.Write(cast);
						value.CastIndex = detectorInfo.CastCount++;
					}
					resultsWriter.Write(value);
					detectorInfo.TargetCount++;
				}
			}
			this.DetectorInfo[detectorIndex] = detectorInfo;
			castsWriter.EndForEachIndex();
			resultsWriter.EndForEachIndex();
		}
	}

	[BurstCompile]
	public struct UpdateOffsets : IJob
	{
		[ReadOnly]
		public int DetectorCount;

		[ReadOnly]
		public int RaycastCountPerDetector;

		public NativeList<TargetPair> Results;

		public NativeArray<DetectorInfo> DetectorInfo;

		public void Execute()
		{
			// This is a running prefix sum: target counts 3, 0, 2 give offsets 0, 3, 3, and
			// Results gets length 5. Cast counts are clamped before summing, so counts 6 and 1
			// with a limit of 4 give cast offsets 0 and 4.
			int targetOffset = 0;
			int castOffset = 0;
			Span<DetectorInfo> span = DetectorInfo.AsSpan();
			for (int i = 0; i < DetectorCount; i++)
			{
				ref DetectorInfo info = ref span[i];
				info.TargetOffset = targetOffset;
				info.CastOffset = castOffset;
				info.CastCount = Math.Min(RaycastCountPerDetector, info.CastCount);
				targetOffset += info.TargetCount;
				castOffset += info.CastCount;
			}
			// Sets the list length so the deferred job array handed to GatherStream covers every
			// detector's slice.
			Results.Length = targetOffset;
		}
	}

	[BurstCompile]
	public struct GatherStream<TCastCommand, TConverter> : IJobParallelFor where TCastCommand : unmanaged where TConverter : unmanaged, IConverter<DetectorCast, TCastCommand>
	{
		[ReadOnly]
		public int RaycastCountPerDetector;

		[ReadOnly]
		public TConverter Converter;

		[ReadOnly]
		public NativeStream.Reader TargetPairStream;

		[ReadOnly]
		public NativeStream.Reader CastStream;

		[ReadOnly]
		public NativeArray<DetectorInfo> DetectorInfo;

		/// <summary>
		/// Each detector writes only inside its own offset range, which is why the parallel-for
		/// restriction can be lifted.
		/// </summary>
		[NativeDisableParallelForRestriction]
		public NativeArray<TargetPair> Results;

		[NativeDisableParallelForRestriction]
		[WriteOnly]
		public NativeArray<TCastCommand> Casts;

		public void Execute(int detectorIndex)
		{
			DetectorInfo detectorInfo = DetectorInfo[detectorIndex];
			int targetCount = TargetPairStream.BeginForEachIndex(detectorIndex);
			for (int i = 0; i < targetCount; i++)
			{
				Results[detectorInfo.TargetOffset + i] = TargetPairStream.Read<TargetPair>();
			}
			TargetPairStream.EndForEachIndex();
			// Sorts only this detector's slice. CastIndex values still point into the stream order
			// of the casts.
			Results.GetSubArray(detectorInfo.TargetOffset, detectorInfo.TargetCount).Sort();
			int streamCastCount = CastStream.BeginForEachIndex(detectorIndex);
			// Under the cap every cast fits, so the casts keep their stream order and the existing
			// CastIndex values stay correct.
			if (streamCastCount <= RaycastCountPerDetector)
			{
				for (int j = 0; j < streamCastCount; j++)
				{
					Casts[detectorInfo.CastOffset + j] = Converter.Convert(CastStream.Read<DetectorCast>());
				}
			}
			else
			{
				NativeArray<TCastCommand> streamCasts = new NativeArray<TCastCommand>(streamCastCount, Allocator.Temp);
				for (int k = 0; k < streamCastCount; k++)
				{
					streamCasts[k] = Converter.Convert(CastStream.Read<DetectorCast>());
				}
				// Over the cap, command slots go out in sorted order. The lowest-metric casting
				// pairs get slots 0 to cap-1 and their CastIndex is rewritten to that slot; later
				// pairs are marked CastLimitExceeded. With cap 2 and casting pairs at metrics 1, 4
				// and 7, the pair at 7 gets the marker.
				int castCount = 0;
				for (int l = 0; l < detectorInfo.TargetCount; l++)
				{
					TargetPair targetPair = Results[detectorInfo.TargetOffset + l];
					if (targetPair.CastIndex >= 0)
					{
						if (castCount < RaycastCountPerDetector)
						{
							Casts[detectorInfo.CastOffset + castCount] = streamCasts[targetPair.CastIndex];
							targetPair.CastIndex = castCount;
							castCount++;
						}
						else
						{
							targetPair.CastIndex = TargetPair.CastLimitExceeded;
						}
						Results[detectorInfo.TargetOffset + l] = targetPair;
					}
				}
				streamCasts.Dispose();
			}
			CastStream.EndForEachIndex();
		}
	}

	/// <summary>
	/// Per-detector counts written by FindTargetsJob. UpdateOffsets fills in the offsets and clamps
	/// CastCount.
	/// </summary>
	public struct DetectorInfo
	{
		public float3 Position;

		public int TargetOffset;

		public int TargetCount;

		public int CastOffset;

		public int CastCount;
	}
}
