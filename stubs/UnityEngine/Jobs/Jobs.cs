// Stand-in for Unity.Jobs (IJob, IJobParallelFor, JobHandle): a job runs inline when it is scheduled; its handle is then complete.
using Unity.Collections;

namespace Unity.Jobs
{
    public interface IJob { void Execute(); }

    public interface IJobParallelFor { void Execute(int index); }

    public struct JobHandle
    {
        static long s_LastId;
        long m_Id;

        // The handle of a job that has run (distinct from default, which stands for no job).
        internal static JobHandle Ran() => new JobHandle { m_Id = ++s_LastId };

        public bool IsCompleted => true;
        public void Complete() { }

        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1) => Ran();
        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1, JobHandle job2) => Ran();
        public static JobHandle CombineDependencies(NativeArray<JobHandle> jobs) => Ran();
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            jobData.Execute();
            return JobHandle.Ran();
        }
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
            return JobHandle.Ran();
        }
    }
}
