// Stand-in for Unity.Collections (Allocator, NativeArray, NativeList, job attributes): native containers as managed storage.
// Views (GetSubArray, AsArray) share their owner's buffer; a buffer is pinned the first time a pointer to it is taken, until Dispose.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Jobs;

namespace Unity.Collections
{
    public enum Allocator { None = 1, Temp = 2, TempJob = 3, Persistent = 4 }

    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class WriteOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableParallelForRestrictionAttribute : Attribute { }

    internal sealed class NativeBuffer<T>
    {
        public T[] Items;
        public int Count;
        GCHandle m_Pin;

        public NativeBuffer(int capacity) { Items = new T[capacity]; }

        public unsafe void* Pointer(int start)
        {
            if (!m_Pin.IsAllocated) m_Pin = GCHandle.Alloc(Items, GCHandleType.Pinned);
            return (byte*)m_Pin.AddrOfPinnedObject() + (long)start * LowLevel.Unsafe.UnsafeUtility.SizeOf<T>();
        }

        public void SetCapacity(int capacity)
        {
            if (capacity == Items.Length) return;
            Unpin();
            Array.Resize(ref Items, capacity);
        }

        public void Unpin() { if (m_Pin.IsAllocated) m_Pin.Free(); }
    }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        internal NativeBuffer<T> m_Buffer;
        internal int m_Start, m_Length;

        internal NativeArray(NativeBuffer<T> buffer, int start, int length) { m_Buffer = buffer; m_Start = start; m_Length = length; }

        /// <summary>
        /// The options are ignored: new managed arrays are always zeroed, so UninitializedMemory
        /// still gives cleared elements, as ClearMemory does in Unity.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
            : this(new NativeBuffer<T>(length), 0, length) { }

        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator) { Array.Copy(array, m_Buffer.Items, array.Length); }

        public int Length => m_Length;
        public bool IsCreated => m_Buffer != null;

        /// <summary>
        /// Neither the index nor m_Length is checked in this stub, so an index past Length reads
        /// the neighbouring elements of a shared buffer; Unity throws there when its safety checks
        /// are on.
        /// </summary>
        public readonly T this[int index]
        {
            get => m_Buffer.Items[m_Start + index];
            set => m_Buffer.Items[m_Start + index] = value;
        }

        public void Dispose()
        {
            m_Buffer?.Unpin();
            m_Buffer = null;
        }

        /// <summary>
        /// Disposes at once rather than after inputDeps finishes, unlike Unity, which schedules the
        /// disposal as a job that depends on inputDeps.
        /// </summary>
        public JobHandle Dispose(JobHandle inputDeps)
        {
            Dispose();
            return inputDeps;
        }

        public Span<T> AsSpan() => new Span<T>(m_Buffer.Items, m_Start, m_Length);

        public NativeArray<T> GetSubArray(int start, int length) => new NativeArray<T>(m_Buffer, m_Start + start, length);

        // A copy: managed storage cannot alias two element types.
        public NativeArray<U> Reinterpret<U>() where U : struct
        {
            var result = new NativeArray<U>(m_Length * LowLevel.Unsafe.UnsafeUtility.SizeOf<T>() / LowLevel.Unsafe.UnsafeUtility.SizeOf<U>(), Allocator.Temp);
            MemoryMarshal.AsBytes(AsSpan()).CopyTo(MemoryMarshal.AsBytes(result.AsSpan()));
            return result;
        }

        public T[] ToArray() => AsSpan().ToArray();

        public static void Copy(NativeArray<T> src, int srcIndex, NativeArray<T> dst, int dstIndex, int length) =>
            src.AsSpan().Slice(srcIndex, length).CopyTo(dst.AsSpan().Slice(dstIndex, length));
        public static void Copy(T[] src, int srcIndex, NativeArray<T> dst, int dstIndex, int length) =>
            src.AsSpan(srcIndex, length).CopyTo(dst.AsSpan().Slice(dstIndex, length));
        public static void Copy(NativeArray<T> src, int srcIndex, T[] dst, int dstIndex, int length) =>
            src.AsSpan().Slice(srcIndex, length).CopyTo(dst.AsSpan(dstIndex, length));

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_Length; i++) yield return m_Buffer.Items[m_Start + i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeList<T> : IDisposable where T : struct
    {
        NativeBuffer<T> m_Buffer;

        public NativeList(int initialCapacity, Allocator allocator) { m_Buffer = new NativeBuffer<T>(initialCapacity); }

        public bool IsCreated => m_Buffer != null;
        public int Capacity { get => m_Buffer.Items.Length; set => m_Buffer.SetCapacity(Math.Max(value, m_Buffer.Count)); }

        public int Length
        {
            get => m_Buffer.Count;
            set
            {
                if (value > Capacity) m_Buffer.SetCapacity(Math.Max(value, Capacity * 2));
                if (value < m_Buffer.Count) Array.Clear(m_Buffer.Items, value, m_Buffer.Count - value);
                m_Buffer.Count = value;
            }
        }

        public void Add(in T value)
        {
            Length++;
            m_Buffer.Items[m_Buffer.Count - 1] = value;
        }

        public void Clear() => Length = 0;

        public NativeArray<T> AsArray() => new NativeArray<T>(m_Buffer, 0, m_Buffer.Count);

        // Jobs run when scheduled, so the list already has the length a deferred job would see.
        public NativeArray<T> AsDeferredJobArray() => AsArray();

        internal unsafe void* Pointer() => m_Buffer.Pointer(0);

        public void Dispose()
        {
            m_Buffer?.Unpin();
            m_Buffer = null;
        }
    }
}
