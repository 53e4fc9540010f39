using System;
using Unity.Collections;
using UnityEngine.Jobs;

public static class NativeArrayExtensions
{
    // Replaces the array by one of the new length holding its first elements; the old one is disposed.
    public static void Resize<T>(this ref NativeArray<T> array, int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) where T : struct
    {
        var resized = new NativeArray<T>(length, allocator, options);
        if (array.IsCreated)
        {
            NativeArray<T>.Copy(array, 0, resized, 0, Math.Min(array.Length, length));
            array.Dispose();
        }
        array = resized;
    }
}

public static class TransformAccessArrayExtensions
{
    // Replaces the array by one of the new capacity holding the same transforms; the old one is disposed.
    public static void Resize(this ref TransformAccessArray array, int capacity, int desiredJobCount = -1)
    {
        var resized = new TransformAccessArray(capacity, desiredJobCount);
        for (int i = 0; i < array.length; i++)
            resized.Add(array[i]);
        array.Dispose();
        array = resized;
    }
}
