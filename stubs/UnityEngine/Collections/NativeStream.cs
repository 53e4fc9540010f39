// Stand-in for Unity.Collections (NativeStream, NativeSortExtension): a stream of per-index item lists, kept as managed storage.
using System;
using System.Collections.Generic;
using Unity.Jobs;

namespace Unity.Collections
{
    public struct NativeStream : IDisposable
    {
        List<object>[] m_Lists;

        public NativeStream(int bufferCount, Allocator allocator)
        {
            m_Lists = new List<object>[bufferCount];
            for (int i = 0; i < bufferCount; i++) m_Lists[i] = new List<object>();
        }

        public Writer AsWriter() => new Writer { m_Lists = m_Lists };
        public Reader AsReader() => new Reader { m_Lists = m_Lists };
        public void Dispose() => m_Lists = null;

        public JobHandle Dispose(JobHandle inputDeps)
        {
            Dispose();
            return inputDeps;
        }

        public struct Writer
        {
            internal List<object>[] m_Lists;
            List<object> m_Current;

            public void BeginForEachIndex(int foreachIndex)
            {
                m_Current = m_Lists[foreachIndex];
                m_Current.Clear();
            }

            public void Write<T>(T value) where T : struct => m_Current.Add(value);
            public void EndForEachIndex() => m_Current = null;
        }

        public struct Reader
        {
            internal List<object>[] m_Lists;
            List<object> m_Current;
            int m_Next;

            public int BeginForEachIndex(int foreachIndex)
            {
                m_Current = m_Lists[foreachIndex];
                m_Next = 0;
                return m_Current.Count;
            }

            /// <summary>
            /// Each item comes back as the boxed value that was written, so Read must name exactly
            /// the written type or the cast throws; Unity's stream reads raw bytes, so there any
            /// struct of the same size would be accepted.
            /// </summary>
            public T Read<T>() where T : struct => (T)m_Current[m_Next++];
            public void EndForEachIndex() => m_Current = null;
        }
    }

    public static class NativeSortExtension
    {
        public static void Sort<T>(this NativeArray<T> array) where T : struct, IComparable<T> =>
            Array.Sort(array.m_Buffer.Items, array.m_Start, array.m_Length);
    }
}
