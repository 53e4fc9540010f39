using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace Rock.Unity.Culling
{
    /// <summary>
    /// Registration of a culled behaviour with the culling system of an observer. The behaviour becomes visible within
    /// the visible distance and invisible beyond the invisible distance (the gap keeps it from flickering).
    /// </summary>
    public struct CullingHandle
    {
        private CullingEntry m_entry;

        /// <summary>
        /// Adds the behaviour or updates its settings; tells whether it is visible now.
        /// </summary>
        public void Update<TObserver>(CulledBehaviour behaviour, Transform transform, bool isDynamic, float visibleDistance, float invisibleDistance, out bool isVisible)
            where TObserver : struct, ICullingObserver
        {
            if (m_entry == null)
            {
                m_entry = new CullingEntry();
                CullingSystem<TObserver>.Entries.Add(m_entry);
            }

            m_entry.Behaviour = behaviour;
            m_entry.Transform = transform;
            m_entry.Position = transform.position;
            m_entry.IsDynamic = isDynamic;
            m_entry.VisibleDistanceSq = visibleDistance * visibleDistance;
            m_entry.InvisibleDistanceSq = invisibleDistance * invisibleDistance;
            m_entry.Remove = CullingSystem<TObserver>.Remove;
            var storage = isDynamic ? CullingDynamicStorage.Data : CullingStaticStorage.Data;
            if (m_entry.Storage == storage)
                storage.Set(m_entry);
            else
            {
                m_entry.Storage?.Remove(m_entry);
                storage.Add(m_entry);
            }
            m_entry.IsVisible = !CullingSystem<TObserver>.TryGetPosition(out var observer) || m_entry.DistanceSq(observer) <= m_entry.VisibleDistanceSq;
            isVisible = m_entry.IsVisible;
        }

        public void Remove()
        {
            if (m_entry != null)
            {
                m_entry.Storage?.Remove(m_entry);
                m_entry.Remove(m_entry);
                m_entry = null;
            }
        }
    }

    internal sealed class CullingEntry
    {
        public CulledBehaviour Behaviour;
        public Transform Transform;
        public Vector3 Position;
        public bool IsDynamic;
        public bool IsVisible;
        public float VisibleDistanceSq;
        public float InvisibleDistanceSq;
        public System.Action<CullingEntry> Remove;
        public CullingStorageData Storage;
        public int Index;

        public float DistanceSq(float3 observer) => math.distancesq(IsDynamic ? (float3)Transform.position : (float3)Position, observer);

        /// <summary> Updates the visibility for the observer position, telling the behaviour when it changes. </summary>
        public void Update(float3 observer)
        {
            float distanceSq = DistanceSq(observer);
            bool isVisible = IsVisible ? distanceSq <= InvisibleDistanceSq : distanceSq <= VisibleDistanceSq;
            if (isVisible != IsVisible)
            {
                IsVisible = isVisible;
                Behaviour.OnVisibilityChanged(isVisible);
            }
        }
    }

    /// <summary>
    /// The culled behaviours seen from one kind of observer, updated every frame.
    /// </summary>
    internal static class CullingSystem<TObserver> where TObserver : struct, ICullingObserver
    {
        public static readonly List<CullingEntry> Entries = new List<CullingEntry>();
        private static TObserver m_observer;

        static CullingSystem()
        {
            m_observer.Initialize();
            PlayerLoopRegistry.Register<UnityEngine.PlayerLoop.PreLateUpdate>(typeof(CullingSystem<TObserver>), UpdateEntries, 0);
        }

        public static bool TryGetPosition(out float3 observer) => m_observer.TryGetPosition(out observer);

        public static void Remove(CullingEntry entry) => Entries.Remove(entry);

        public static void UpdateEntries()
        {
            if (!TryGetPosition(out var observer))
                return;

            for (int i = Entries.Count - 1; i >= 0; i--)
            {
                if (i < Entries.Count)
                    Entries[i].Update(observer);
            }
        }
    }
}
