/*
 * Holds values in a persistent native array indexed by slot. Add and Update write the slot, Resize
 * copies into a new array and disposes the old one, and RemoveAtSwapBack moves the last slot's
 * value into the removed one.
 */
using System;
using Unity.Collections;

// Storage (see Storage<,>) of plain values in one native array, for jobs to read.
public struct NativeArrayStorage<T> : IStorage<T> where T : struct
{
    public NativeArray<T> Data;

    public NativeArrayStorage(int capacity)
    {
        Data = new NativeArray<T>(capacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
    }

    public int Capacity => Data.Length;

    void IStorage<T>.Add(int slot, T value) => Data[slot] = value;
    void IStorage<T>.Update(int slot, T value) => Data[slot] = value;

    void IStorage.Resize(int capacity)
    {
        // Uninitialized memory: slots past the old length hold undefined data until they are
        // written.
        var data = new NativeArray<T>(capacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        NativeArray<T>.Copy(Data, 0, data, 0, Math.Min(Data.Length, capacity));
        Data.Dispose();
        Data = data;
    }

    void IStorage.RemoveAtSwapBack(int removedSlot, int lastSlot)
    {
        if (removedSlot != lastSlot) Data[removedSlot] = Data[lastSlot];
    }

    public void Dispose()
    {
        if (Data.IsCreated) Data.Dispose();
    }
}
