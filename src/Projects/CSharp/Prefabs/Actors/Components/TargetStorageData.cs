using Unity.Collections;
using UnityEngine.Jobs;

/// <summary>
/// Storage data for all existing <see cref="Target"/> transforms.
/// </summary>
public struct TargetStorageData : IStorage<TargetData>
{
    #region Fields

    /// <summary>
    /// Target's (can be) moving transforms. To be used as IJobParallelForTransform' transform input.
    /// </summary>
    public TransformAccessArray TransformComponents;

    /// <summary>
    /// Local offsets from transform position, which will become input for all jobs.
    /// </summary>
    public NativeArray<Unity.Mathematics.float3> LocalOffsets;

    /// <summary>
    /// Settings of targets.
    /// </summary>
    public NativeArray<TargetSettings> Settings;

    /// <summary>
    /// Results of transforms transformation. To be used as output for IJobParallelForTransform jobs.
    /// </summary>
    public NativeArray<TargetTransform> Transforms;

    #endregion

    #region Properties

    public int Count => TransformComponents.length;

    public int Capacity => LocalOffsets.Length;

    #endregion

    public TargetStorageData(int defaultCapacity)
    {
        TransformComponents = new TransformAccessArray(defaultCapacity, -1);
        LocalOffsets = new NativeArray<Unity.Mathematics.float3>(defaultCapacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        Settings = new NativeArray<TargetSettings>(defaultCapacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        Transforms = new NativeArray<TargetTransform>(defaultCapacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
    }

    public void Dispose()
    {
        TransformComponents.Dispose();
        LocalOffsets.Dispose();
        Settings.Dispose();
        Transforms.Dispose();
    }

    #region IStorage

    void IStorage<TargetData>.Add(int slot, TargetData target)
    {
        TransformComponents.Add(target.Transform);
        LocalOffsets[slot] = target.LocalOffset;
        Settings[slot] = target.Settings;
    }

    /// <summary>
    /// Updates data in the Slot
    /// </summary>
    /// <param name="slot">Slot to update</param>
    /// <param name="target">Updated data</param>
    void IStorage<TargetData>.Update(int slot, TargetData target)
    {
        TransformComponents[slot] = target.Transform;
        LocalOffsets[slot] = target.LocalOffset;
        Settings[slot] = target.Settings;
    }

    void IStorage.Resize(int capacity)
    {
        TransformComponents.Resize(capacity, -1);
        LocalOffsets.Resize(capacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        Settings.Resize(capacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);

        Transforms.Dispose();
        Transforms = new NativeArray<TargetTransform>(capacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
    }

    void IStorage.RemoveAtSwapBack(int removedSlot, int lastSlot)
    {
        TransformComponents.RemoveAtSwapBack(removedSlot);

        if (removedSlot != lastSlot)
        {
        LocalOffsets[removedSlot] = LocalOffsets[lastSlot];
            Settings[removedSlot] = Settings[lastSlot];
    }
    }

    #endregion
}
