using System;
using Unity.Mathematics;
using UnityEngine;

namespace Rock.Unity.Culling
{
    /// <summary>
    /// Culled behaviours of one kind side by side: their transforms, positions and runtime states; the first Count
    /// of each are in use.
    /// </summary>
    public sealed class CullingStorageData
    {
        public Transform[] TransformComponents = new Transform[16];
        public float3[] Positions = new float3[16];
        internal CullingEntry[] Runtimes = new CullingEntry[16];
        public int Count;

        internal void Add(CullingEntry entry)
        {
            if (Count == Runtimes.Length)
            {
                Array.Resize(ref TransformComponents, Count * 2);
                Array.Resize(ref Positions, Count * 2);
                Array.Resize(ref Runtimes, Count * 2);
            }
            entry.Storage = this;
            entry.Index = Count++;
            Runtimes[entry.Index] = entry;
            Set(entry);
        }

        internal void Set(CullingEntry entry)
        {
            TransformComponents[entry.Index] = entry.Transform;
            Positions[entry.Index] = entry.Position;
        }

        /// <summary>Removes the entry; the last one takes its place.</summary>
        internal void Remove(CullingEntry entry)
        {
            var last = Runtimes[--Count];
            last.Index = entry.Index;
            Runtimes[last.Index] = last;
            Set(last);
            Runtimes[Count] = null;
            TransformComponents[Count] = null;
            entry.Storage = null;
        }
    }

    /// <summary>Culled behaviours that stay in place: seen at the positions they had when they were updated.</summary>
    public static class CullingStaticStorage
    {
        public static readonly CullingStorageData Data = new CullingStorageData();
        public static int DataCount => Data.Count;
    }

    /// <summary>Culled behaviours that move: seen where their transforms are.</summary>
    public static class CullingDynamicStorage
    {
        public static readonly CullingStorageData Data = new CullingStorageData();
        public static int DataCount => Data.Count;
    }
}
