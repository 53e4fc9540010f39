/*
 * Streams the ragdoll body's pose from the server to clients. On the server, FixedUpdate samples
 * position and rotation once per sync interval. When the pose has changed, it moves the old
 * snapshot into m_previous and bumps CurrentVersion, which GetVersion reports. Serialize sends
 * that version with both snapshots. On clients, Deserialize queues only snapshots newer than the
 * last version seen, and FixedUpdate blends queued states onto a body kept kinematic while
 * enabled.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Synchronizes the root state of a ragdoll over the network.
/// </summary>
public class RagdollSync : NetworkStateComponent
{
    [NotNull, SerializeField]
    private RagdollElement m_ragdoll;

    [NotNull, SerializeField]
    private Health m_health;

    [SerializeField, Tooltip("Shortest interval between sending two snapshots")]
    private float m_syncInterval = 0.2f;

    [SerializeField]
    private float m_positionThreshold = 0.05f;

    private Snapshot m_current;

    private Snapshot m_previous;

    private float m_serverElapsed;

    private ClientInterpolationQueue<Snapshot> m_clientQueue = new ClientInterpolationQueue<Snapshot>();

    private int m_clientVersion;

    protected override void Reset()
    {
        base.Reset();
        TryGetComponent<RagdollElement>(out m_ragdoll);
    }

    private void OnEnable()
    {
        // A dead ragdoll is left to physics: the component switches itself off before touching the
        // body or the timer.
        if (m_health.IsDead)
        {
            enabled = false;
            return;
        }

        if (!NetworkServer.active)
        {
            // Clients make the body kinematic so physics does not pull it away from the received
            // poses; OnDisable undoes this.
            m_ragdoll.Body.isKinematic = true;
        }

        // Starting above the interval makes the first server FixedUpdate sample at once, e.g. 0.4
        // > 0.2 with the default interval.
        m_serverElapsed = m_syncInterval * 2;
        m_clientQueue.Clear();
    }

    private void OnDisable()
    {
        if (!NetworkServer.active)
        {
            m_ragdoll.Body.isKinematic = false;
        }
    }

    private void FixedUpdate()
    {
        // Disabling here also runs OnDisable, which hands a client's body back to physics once the
        // ragdoll is dead.
        if (m_health.IsDead)
        {
            enabled = false;
            return;
        }

        if (NetworkServer.active)
        {
            m_serverElapsed += Time.fixedDeltaTime;
            if (m_serverElapsed > m_syncInterval)
            {
                m_serverElapsed = 0;
                var state = GetCurrentState();
                if (!Equals(m_current, state))
                {
                    // Before the first change m_current is the default struct with an all-zero
                    // rotation, so the first sample serves as its own previous instead of sending
                    // that empty pose.
                    m_previous = m_current.Transform.Orientation.IsZero() ? state : m_current;
                    m_current = state;
                    CurrentVersion++;
                }
            }
        }
        else
        {
            // The step is the share of one sync interval covered by a fixed tick, e.g. 0.02 / 0.2
            // = 0.1, so ten ticks span one snapshot gap.
            if (m_clientQueue.TryGetStates(Time.fixedDeltaTime / m_syncInterval, out var current, out var target, out var blend))
            {
                current.InterpolateTo(target, blend);
                ApplyState(current);
            }
        }
    }

    private Snapshot GetCurrentState()
    {
        return new Snapshot()
        {
            Transform =
            { 
                Position = m_ragdoll.Body.transform.position,
                Orientation = m_ragdoll.Body.transform.rotation
            }
        };
    }

    private void ApplyState(in Snapshot state)
    {
        var transformState = state.Transform;
        transformState.AssignTo(m_ragdoll.Body.transform);
    }

    /// <summary>
    /// Position counts as unchanged within m_positionThreshold; rotation is compared after packing,
    /// so differences the packing drops are not changes.
    /// </summary>
    private bool Equals(in Snapshot left, in Snapshot right)
    {
        return left.Transform.Position.NearEqual(right.Transform.Position, m_positionThreshold)
            && QuaternionPack.Pack(left.Transform.Orientation) == QuaternionPack.Pack(right.Transform.Orientation);
    }

    protected override int GetVersion()
    {
        return CurrentVersion;
    }

    protected override float GetPriority(int clientConnectionId, GameObject player, Vector3 playerPosition)
    {
        var distance = Vector3.Distance(playerPosition, transform.position);
        // Ranges from 1 at zero distance towards 2 far away; at 50 units it is 1 + 50 / 100 = 1.5.
        return 1 + distance / (50 + distance);
    }

    protected override bool Serialize(int clientConnectionId, NetworkWriter writer, int availableSpace, ref ServerCustomData customData)
    {
        // Writes nothing and returns false unless the version and both snapshots fit.
        if (availableSpace >= sizeof(int) + Snapshot.SizeInBytes * 2)
        {
            writer.WriteInt32(CurrentVersion);
            m_previous.Serialize(writer);
            m_current.Serialize(writer);
            return true;
        }

        return false;
    }

    protected override void Deserialize(NetworkReader reader)
    {
        var version = reader.ReadInt32();
        m_previous.Deserialize(reader);
        m_current.Deserialize(reader);

        // The pair holds two consecutive versions: with 5 last seen, receiving 7 pushes both,
        // receiving 6 pushes only current, and receiving 5 or less pushes nothing.
        if (m_clientVersion < version - 1)
        {
            m_clientQueue.Push(m_previous);
        }
        if (m_clientVersion < version)
        {
            m_clientQueue.Push(m_current);
        }
        m_clientVersion = version;
    }

    public struct Snapshot : INetworkSerializable
    {
        public const int SizeInBytes = 10;

        public QTransform Transform;

        public void Serialize(NetworkWriter writer)
        {
            // Deserialize must read in this same order: packed rotation first, then position.
            writer.WriteUInt32(QuaternionPack.Pack(Transform.Orientation));
            writer.WriteVector3(Transform.Position);
        }

        public void Deserialize(NetworkReader reader)
        {
            Transform.Orientation = QuaternionPack.Unpack(reader.ReadUInt32());
            Transform.Position = reader.ReadVector3();
        }

        /// <summary>
        /// Changes this copy in place; a t of 0 keeps it and 1 reaches the target.
        /// </summary>
        public void InterpolateTo(Snapshot target, float t)
        {
            Transform.Orientation = Quaternion.Slerp(Transform.Orientation, target.Transform.Orientation, t);
            Transform.Position = Vector3.Lerp(Transform.Position, target.Transform.Position, t);
        }
    }
}
