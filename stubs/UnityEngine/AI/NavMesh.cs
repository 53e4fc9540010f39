// Stand-in for UnityEngine.AI (NavMesh, NavMeshAgent, NavMeshPath, NavMeshObstacle...) and Unity.AI.Navigation (NavMeshLink):
// no NavMesh is baked, every point is on it and every path is the straight line between its ends. Agents hold their state and
// do not move by themselves.
using System;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
    }

    public struct NavMeshQueryFilter
    {
        public int agentTypeID { get; set; }
        public int areaMask { get; set; }
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
    }

    public struct OffMeshLinkData
    {
        public Vector3 startPos { get; internal set; }
        public Vector3 endPos { get; internal set; }
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];

        public Vector3[] corners => (Vector3[])m_Corners.Clone();
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

        internal void Clear()
        {
            m_Corners = new Vector3[0];
            status = NavMeshPathStatus.PathInvalid;
        }

        internal void SetStraight(Vector3 from, Vector3 to)
        {
            m_Corners = new[] { from, to };
            status = NavMeshPathStatus.PathComplete;
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        static readonly string[] s_AreaNames = { "Walkable", "Not Walkable", "Jump" };

        public static int pathfindingIterationsPerFrame { get; set; } = 100;

        /// <summary>
        /// maxDistance and areaMask are ignored and the hit is always the source point itself,
        /// whereas Unity returns false when no NavMesh of the allowed areas lies within
        /// maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0, mask = 1 };
            return true;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter) =>
            SamplePosition(sourcePosition, out hit, maxDistance, filter.areaMask);

        // Nothing blocks the line, so the ray never hits an edge.
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = targetPosition, distance = Vector3.Distance(sourcePosition, targetPosition), mask = 1 };
            return false;
        }

        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, NavMeshQueryFilter filter) =>
            Raycast(sourcePosition, targetPosition, out hit, filter.areaMask);

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.SetStraight(sourcePosition, targetPosition);
            return true;
        }

        public static string[] GetAreaNames() => (string[])s_AreaNames.Clone();
        public static int GetAreaFromName(string areaName) => Array.IndexOf(s_AreaNames, areaName);
        public static NavMeshBuildSettings GetSettingsByIndex(int index) => new NavMeshBuildSettings { agentTypeID = 0 };
    }

    public sealed class NavMeshAgent : Behaviour
    {
        // Runtime state, not copied by Instantiate.
        [NonSerialized] readonly NavMeshPath m_Path = new NavMeshPath();
        [NonSerialized] Vector3 m_Destination;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public bool autoBraking { get; set; } = true;
        public float baseOffset { get; set; }
        public float height { get; set; } = 2f;
        public int avoidancePriority { get; set; } = 50;
        public int agentTypeID { get; set; }
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool updateUpAxis { get; set; } = true;
        public bool isStopped { get; set; }
        [field: NonSerialized] public Vector3 velocity { get; set; }

        public bool isOnNavMesh => isActiveAndEnabled;
        public bool isOnOffMeshLink => false;
        public OffMeshLinkData currentOffMeshLinkData => default;
        public Object navMeshOwner => null;
        /// <summary>
        /// Always false because SetDestination and SetPath fill in the path at once, whereas Unity
        /// works a path out over later frames and reports true until it is ready.
        /// </summary>
        public bool pathPending => false;
        public bool isPathStale => false;
        public bool hasPath => m_Path.status != NavMeshPathStatus.PathInvalid;
        public NavMeshPathStatus pathStatus => m_Path.status;
        public Vector3 steeringTarget => hasPath ? m_Destination : transform.position;
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, m_Destination) : 0f;

        /// <summary>
        /// Reading gives the transform's position and setting it moves the transform at once,
        /// whereas in Unity this is the agent's simulated position, which can drift from the
        /// transform while updatePosition is off.
        /// </summary>
        public Vector3 nextPosition { get => transform.position; set => transform.position = value; }

        public Vector3 destination { get => hasPath ? m_Destination : transform.position; set => SetDestination(value); }

        public NavMeshPath path { get => new NavMeshPath { m_Corners = m_Path.m_Corners, status = m_Path.status }; set => SetPath(value); }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            m_Destination = target;
            m_Path.SetStraight(transform.position, target);
            return true;
        }

        public bool SetPath(NavMeshPath path)
        {
            if (!isOnNavMesh || path.m_Corners.Length == 0) return false;
            m_Path.m_Corners = path.m_Corners;
            m_Path.status = path.status;
            m_Destination = path.m_Corners[path.m_Corners.Length - 1];
            return true;
        }

        public void ResetPath() => m_Path.Clear();

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        // The point maxDistance along the straight path; true when the path ends before it.
        public bool SamplePathPosition(int areaMask, float maxDistance, out NavMeshHit hit)
        {
            Vector3 from = transform.position, to = hasPath ? m_Destination : from;
            float length = Vector3.Distance(from, to);
            bool ended = maxDistance >= length && length > 0;
            hit = new NavMeshHit { position = ended || length == 0 ? to : Vector3.Lerp(from, to, maxDistance / length), distance = Math.Min(maxDistance, length), mask = 1 };
            return ended;
        }

        public void CompleteOffMeshLink() { }
        public void ActivateCurrentOffMeshLink(bool activated) { }
    }

    public sealed class NavMeshObstacle : Behaviour
    {
    }
}

namespace Unity.AI.Navigation
{
    public class NavMeshLink : UnityEngine.MonoBehaviour
    {
        public int area { get; set; }
        // No navigation mesh is baked here: there is no registered link to move.
        public void UpdateLink() { }
    }
}
