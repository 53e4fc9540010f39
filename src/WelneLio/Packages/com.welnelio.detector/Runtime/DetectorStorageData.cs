/*
 * Stores detectors slot by slot in parallel arrays of transforms, evaluators and sampled
 * transforms, plus two result buffers: one that callers read and one that jobs write. The IStorage
 * methods add, update, resize and remove slots and keep every array in step with
 * TransformComponents, whose length is the live count. FetchJobData swaps the two buffers when the
 * job side carries a newer Version, so reads switch to fresh results without copying.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Jobs;

public struct DetectorStorageData<TEvaluator> : IStorage<DetectorData<TEvaluator>>, IStorage, IDisposable where TEvaluator : unmanaged, IDetectorEvaluator
{
	public TransformAccessArray TransformComponents;

	public NativeArray<TEvaluator> Evaluators;

	public NativeArray<DetectorTransform> Transforms;

	public DetectorResultData CurrentResults;

	public DetectorResultData JobResults;

	/// <summary>
	/// Count grows with each Add to the transform array, while Capacity is the allocated length of
	/// the other arrays.
	/// </summary>
	public int Count => TransformComponents.length;

	public int Capacity => Evaluators.Length;

	public DetectorStorageData(int defaultCapacity)
	{
		TransformComponents = new TransformAccessArray(defaultCapacity);
		Evaluators = new NativeArray<TEvaluator>(defaultCapacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
		Transforms = new NativeArray<DetectorTransform>(defaultCapacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
		CurrentResults = new DetectorResultData(defaultCapacity);
		JobResults = new DetectorResultData(defaultCapacity);
	}

	public void Dispose()
	{
		TransformComponents.Dispose();
		Evaluators.Dispose();
		Transforms.Dispose();
		CurrentResults.Dispose();
		JobResults.Dispose();
	}

	public void FetchJobData()
	{
		if (JobResults.Version > CurrentResults.Version)
		{
			// A swap rather than a copy, so the older buffer becomes the next job target. Example:
			// with Current at version 3 and Job at version 4, Current holds version 4 after the
			// swap.
			MathUtil.Swap(ref CurrentResults, ref JobResults);
		}
	}

	void IStorage<DetectorData<TEvaluator>>.Add(int slot, DetectorData<TEvaluator> detector)
	{
		// TransformComponents.Add appends rather than writing at slot, so slot is expected to
		// equal the current Count.
		TransformComponents.Add(detector.Transform);
		Evaluators[slot] = detector.Evaluator;
		CurrentResults.Add(slot);
		JobResults.Add(slot);
	}

	void IStorage<DetectorData<TEvaluator>>.Update(int slot, DetectorData<TEvaluator> detector)
	{
		TransformComponents[slot] = detector.Transform;
		Evaluators[slot] = detector.Evaluator;
	}

	void IStorage.Resize(int capacity)
	{
		TransformAccessArrayExtensions.Resize(ref TransformComponents, capacity, -1);
		NativeArrayExtensions.Resize(ref Evaluators, capacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
		// Transforms is reallocated without copying, so its contents must be refilled before they
		// are read.
		Transforms.Dispose();
		Transforms = new NativeArray<DetectorTransform>(capacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
		CurrentResults.Resize(capacity);
		JobResults.Resize(capacity);
	}

	void IStorage.RemoveAtSwapBack(int removedSlot, int lastSlot)
	{
		// The transform array does its own swap-back. The other arrays copy the last slot only
		// when the removed slot is not already last.
		TransformComponents.RemoveAtSwapBack(removedSlot);
		if (removedSlot != lastSlot)
		{
			Evaluators[removedSlot] = Evaluators[lastSlot];
			CurrentResults.RemoveAtSwapBack(removedSlot, lastSlot);
			JobResults.RemoveAtSwapBack(removedSlot, lastSlot);
		}
	}
}
