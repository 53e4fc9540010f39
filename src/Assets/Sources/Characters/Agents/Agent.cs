/*
 * Networked agent component that exposes its target, navigation, health, brain and despawn
 * components and keeps a static registry of enabled agents through TrackingHandler. On enable it
 * registers itself and is put in a shared observer update queue; on disable it is taken out of the
 * registry. On the server, Start spawns the object on the network, and OnCheckObserver then limits
 * which connections see it by distance.
 */
using JetBrains.Annotations;
using Unity.Collections;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

public class Agent : NetworkBehaviour
{
	[NotNull]
	[SerializeField]
	private Target m_target;
	[SerializeField]
	[ValidateComponents]
	private NavMeshAgent m_navMeshAgent;
	[NotNull]
	[SerializeField]
	[ValidateComponents]
	private Health m_health;
	[NotNull]
	[SerializeField]
	[ValidateComponents]
	private BrainComponent m_brain;
    [NotNull]
    [SerializeField]
    private AgentDespawn m_despawn;

    [SerializeField]
    private int m_syncDisance = 220;

	private bool m_inQueue;
    /// <summary>
    /// The queue is static and shared by every agent; the lambda hands it a reference to each
    /// agent's own m_inQueue flag.
    /// </summary>
    private static ObserverUpdateQueue<Agent> m_queue = new ObserverUpdateQueue<Agent>(x => ref x.m_inQueue);


    public Target Target => m_target;

	public NavMeshAgent NavMeshAgent => m_navMeshAgent;

	public Health Health => m_health;

	public BrainComponent Brain => m_brain;

    public AgentDespawn Despawn => m_despawn;

    /// <summary>
    /// Counts only enabled agents, because instances are added in OnEnable and removed in
    /// OnDisable.
    /// </summary>
    public static int TotalCount => Instances.Count;

    public static int MaxCount => GlobalConfig<GameplayConfig>.Value.MaxAgentCount;

	public static OrderedHashSet<Agent>.Reader Instances => TrackingHandler<Agent>.Instances;

    protected void OnEnable()
    {
        TrackingHandler<Agent>.AddInstance(this);
        m_queue.Enqueue(this);
    }

    protected void OnDisable()
    {
        TrackingHandler<Agent>.RemoveInstance(this);
    }

    private void Start()
    {
        if(NetworkServer.active)
            NetworkServer.Spawn(gameObject);
    }

    public override bool OnCheckObserver(NetworkConnection conn, bool currentlyVisible)
    {
        // Hysteresis on visibility: with 220 and a SyncHysteresisDistance of 30, the range passed
        // is 250 for a connection that already sees the agent and 220 for one that does not.
        return conn.IsWithinDistance(transform, m_syncDisance + (currentlyVisible ? GlobalConfig<GameplayConfig>.Value.SyncHysteresisDistance : 0.0f));
    }
}
