// Stand-in for the Unity engine (RaycastCommand, SpherecastCommand, OverlapCapsuleCommand): a batch runs inline when it is
// scheduled, each command writing its hits (nearest first, maxHits per command) as the single queries find them.
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;

namespace UnityEngine
{
    public struct RaycastCommand
    {
        public RaycastCommand(Vector3 from, Vector3 direction, QueryParameters queryParameters, float distance)
        {
            this.from = from; this.direction = direction; this.queryParameters = queryParameters; this.distance = distance;
        }
        public Vector3 from { get; set; }
        public Vector3 direction { get; set; }
        public float distance { get; set; }
        public QueryParameters queryParameters;

        public static JobHandle ScheduleBatch(NativeArray<RaycastCommand> commands, NativeArray<RaycastHit> results, int minCommandsPerJob, JobHandle dependsOn)
            => ScheduleBatch(commands, results, minCommandsPerJob, 1, dependsOn);
        /// <summary>
        /// dependsOn and minCommandsPerJob are ignored here and the returned handle is already
        /// complete, unlike Unity, which waits for dependsOn before running the batch and can split
        /// it across several jobs.
        /// </summary>
        public static JobHandle ScheduleBatch(NativeArray<RaycastCommand> commands, NativeArray<RaycastHit> results, int minCommandsPerJob, int maxHits, JobHandle dependsOn)
        {
            for (int i = 0; i < commands.Length; i++)
                SpherecastCommand.Write(results, i, maxHits, commands[i].from, commands[i].direction, 0f, commands[i].distance, commands[i].queryParameters);
            return JobHandle.Ran();
        }
    }

    public struct SpherecastCommand
    {
        public SpherecastCommand(Vector3 origin, float radius, Vector3 direction, QueryParameters queryParameters, float distance)
        {
            this.origin = origin; this.radius = radius; this.direction = direction; this.queryParameters = queryParameters; this.distance = distance;
        }
        public Vector3 origin { get; set; }
        public float radius { get; set; }
        public Vector3 direction { get; set; }
        public float distance { get; set; }
        public QueryParameters queryParameters;

        public static JobHandle ScheduleBatch(NativeArray<SpherecastCommand> commands, NativeArray<RaycastHit> results, int minCommandsPerJob, JobHandle dependsOn)
            => ScheduleBatch(commands, results, minCommandsPerJob, 1, dependsOn);
        public static JobHandle ScheduleBatch(NativeArray<SpherecastCommand> commands, NativeArray<RaycastHit> results, int minCommandsPerJob, int maxHits, JobHandle dependsOn)
        {
            for (int i = 0; i < commands.Length; i++)
                Write(results, i, maxHits, commands[i].origin, commands[i].direction, commands[i].radius, commands[i].distance, commands[i].queryParameters);
            return JobHandle.Ran();
        }

        internal static void Write(NativeArray<RaycastHit> results, int index, int maxHits, Vector3 origin, Vector3 direction, float radius, float distance, QueryParameters query)
        {
            var hits = new List<RaycastHit>();
            Physics.Cast(origin, direction, radius, distance, query.layerMask, query.hitTriggers, hits, out _);
            for (int k = 0; k < maxHits; k++) results[index * maxHits + k] = k < hits.Count ? hits[k] : default;
        }
    }

    public struct OverlapCapsuleCommand
    {
        public OverlapCapsuleCommand(Vector3 point0, Vector3 point1, float radius, QueryParameters queryParameters)
        {
            this.point0 = point0; this.point1 = point1; this.radius = radius; this.queryParameters = queryParameters;
        }
        public Vector3 point0 { get; set; }
        public Vector3 point1 { get; set; }
        public float radius { get; set; }
        public QueryParameters queryParameters;

        public static JobHandle ScheduleBatch(NativeArray<OverlapCapsuleCommand> commands, NativeArray<ColliderHit> results, int minCommandsPerJob, int maxHits, JobHandle dependsOn = default)
        {
            for (int i = 0; i < commands.Length; i++)
            {
                var c = commands[i];
                var found = Physics.OverlapCapsule(c.point0, c.point1, c.radius, c.queryParameters.layerMask, c.queryParameters.hitTriggers);
                for (int k = 0; k < maxHits; k++) results[i * maxHits + k] = new ColliderHit { m_Collider = k < found.Length ? found[k] : null };
            }
            return JobHandle.Ran();
        }
    }
}
