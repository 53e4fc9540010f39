// Stand-in for UnityEngine.Jobs (TransformAccessArray, TransformAccess, IJobParallelForTransform): transform jobs run inline
// when scheduled, over the real Transforms of the array.
using System;
using System.Collections.Generic;
using Unity.Jobs;

namespace UnityEngine.Jobs
{
    public interface IJobParallelForTransform { void Execute(int index, TransformAccess transform); }

    public struct TransformAccess
    {
        readonly Transform m_Transform;
        internal TransformAccess(Transform transform) { m_Transform = transform; }

        public bool isValid => m_Transform != null;
        public Vector3 position { get => m_Transform.position; set => m_Transform.position = value; }
        public Quaternion rotation { get => m_Transform.rotation; set => m_Transform.rotation = value; }
        public Matrix4x4 localToWorldMatrix => m_Transform.localToWorldMatrix;
    }

    public struct TransformAccessArray : IDisposable
    {
        List<Transform> m_Transforms;

        public TransformAccessArray(int capacity, int desiredJobCount = -1) { m_Transforms = new List<Transform>(capacity); }

        public int length => m_Transforms.Count;
        public Transform this[int index] { get => m_Transforms[index]; set => m_Transforms[index] = value; }
        public void Add(Transform transform) => m_Transforms.Add(transform);

        public void RemoveAtSwapBack(int index)
        {
            int last = m_Transforms.Count - 1;
            m_Transforms[index] = m_Transforms[last];
            m_Transforms.RemoveAt(last);
        }

        public void Dispose() => m_Transforms = null;
    }

    public static class IJobParallelForTransformExtensions
    {
        /// <summary>
        /// dependsOn is ignored in this stub and the indices run one after another on the calling
        /// thread; Unity holds the job until dependsOn has finished and may spread the indices over
        /// worker threads.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms, JobHandle dependsOn) where T : struct, IJobParallelForTransform
        {
            for (int i = 0; i < transforms.length; i++) jobData.Execute(i, new TransformAccess(transforms[i]));
            return JobHandle.Ran();
        }

        public static JobHandle ScheduleReadOnly<T>(this T jobData, TransformAccessArray transforms, int batchSize, JobHandle dependsOn = default) where T : struct, IJobParallelForTransform =>
            jobData.Schedule(transforms, dependsOn);
    }
}
