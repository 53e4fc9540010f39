// Stand-in for the Unity engine (RaycastCommand, SpherecastCommand, OverlapCapsuleCommand): batched queries hold their
// parameters.
namespace UnityEngine
{
    public struct RaycastCommand
    {
        public RaycastCommand(Vector3 from, Vector3 direction, QueryParameters queryParameters, float distance = float.MaxValue)
        {
            this.from = from; this.direction = direction; this.queryParameters = queryParameters; this.distance = distance;
        }
        public Vector3 from { get; set; }
        public Vector3 direction { get; set; }
        public float distance { get; set; }
        public QueryParameters queryParameters;
    }

    public struct SpherecastCommand
    {
        public SpherecastCommand(Vector3 origin, float radius, Vector3 direction, QueryParameters queryParameters, float distance = float.MaxValue)
        {
            this.origin = origin; this.radius = radius; this.direction = direction; this.queryParameters = queryParameters; this.distance = distance;
        }
        public Vector3 origin { get; set; }
        public float radius { get; set; }
        public Vector3 direction { get; set; }
        public float distance { get; set; }
        public QueryParameters queryParameters;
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
    }
}
