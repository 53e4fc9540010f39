/*
 * Spawns and despawns agents behind a pooled, networked elevator effect. Spawn and Despawn take a
 * pooled instance at the agent's transform; that instance stores the agent and the mode, spawns
 * itself on the server, restarts the matching animation and schedules OnTimerElapsed after the
 * configured delay. The timer shows, hides or destroys the agent. When the animation finishes, a
 * spawned agent that is still alive has its brain re-enabled, and the instance is stopped. Mode
 * and animation progress are sent over the network and saved, so clients and reloads resume
 * midway.
 */
using UnityEngine;
using UnityEngine.Networking;

public class CogUnitElevator : UnitSpawner, IPersistentBehaviourLateLoad<CogUnitElevator.Data>
{
    [NotNull, SerializeField, ValidateComponents] private PooledPrefab m_pooled = default;
    [NotNull, SerializeField] private SimpleAnimation m_spawn = default;
    [NotNull, SerializeField] private SimpleAnimation m_despawn = default;
    [SerializeField, Tooltip("Time after which is the agent enabled")] private float m_agentSpawnTime = 0.5f;
    [SerializeField, Tooltip("Time after which is the agent disabled")] private float m_agentDespawnTime = 0.5f;

    private Agent m_agent;
    /// <summary>
    /// Despawn hides the agent, while Destroy removes its GameObject; both use the despawn
    /// animation.
    /// </summary>
    public enum Mode
    {
        Spawn,
        Despawn,
        Destroy
    }

    private Mode m_mode;

    private void Awake()
    {
        m_spawn.Finished += OnFinished;
        m_despawn.Finished += OnFinished;
    }
    private void OnDestroy()
    {
        m_spawn.Finished -= OnFinished;
        m_despawn.Finished -= OnFinished;
    }

    /// <summary>
    /// On the server, removes the network object from clients when the pooled instance is turned
    /// off.
    /// </summary>
    private void OnDisable()
    {
        if (NetworkServer.active)
            NetworkServer.UnSpawn(netIdentity);
    }

    /// <summary>
    /// Writes the mode as one byte and the animation progress as a half-precision value, so clients
    /// play the same animation from the same point.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WriteByte((byte)m_mode);
        writer.WriteHalf(GetAnimation(m_mode).NormalizedTime);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        m_mode = (Mode)reader.ReadByte();
        var time = reader.ReadHalf();

        var anim = GetAnimation(m_mode);
        anim.Play();
        anim.NormalizedTime = time;
    }

    CogUnitElevator GetPooledInstance(Transform transform)
    {
        return m_pooled.Instantiate(position: transform.position, rotation: transform.rotation).GetComponent<CogUnitElevator>();
    }

    /// <summary>
    /// Agents are created disabled, so they stay hidden until the elevator timer shows them.
    /// </summary>
    public override Agent Instantiate(Agent prefab, QTransform transform)
    {
        return prefab.InstantiateDisabled(transform.Position, transform.Orientation);
    }
    public override void Spawn(Agent instance)
    {
        // Deactivated explicitly; OnTimerElapsed activates the agent after m_agentSpawnTime.
        instance.gameObject.SetActive(false);
        GetPooledInstance(instance.transform).Play(instance, Mode.Spawn);
    }
    public override void Despawn(Agent instance, bool destroy)
    {
        GetPooledInstance(instance.transform).Play(instance, destroy ? Mode.Destroy : Mode.Despawn);
    }

    void Play(Agent instance, Mode mode)
    {
        m_agent = instance;
        m_mode = mode;
        // With the default values, the agent appears or disappears 0.5 seconds after the animation
        // starts.
        float delay = mode == Mode.Spawn ? m_agentSpawnTime : m_agentDespawnTime;

        NetworkServer.Spawn(netIdentity);
        GetAnimation(mode).Restart();

        this.OnUpdate(delay, s => s.OnTimerElapsed());
    }

    SimpleAnimation GetAnimation(Mode mode)
    {
        switch (mode)
        {
            case Mode.Spawn:
                return m_spawn;
            default:
                return m_despawn;
        }
    }

    void OnTimerElapsed()
    {
        // The agent may already have been cleared by OnFinished if the animation ended before the
        // timer fired.
        if (m_agent == null)
            return;

        if (m_mode == Mode.Destroy)
        {
            Destroy(m_agent.gameObject);
            m_agent = null;
        }
        else if (m_mode == Mode.Despawn)
        {
            m_agent.gameObject.SetActive(false);
            m_agent = null;
        }
        else
        {
            m_agent.gameObject.SetActive(true);
            // The brain stays off until the spawn animation finishes, at which point OnFinished
            // enables it if the agent is alive.
            m_agent.Brain.enabled = false;
        }
        m_mode = Mode.Spawn;
    }

    private void OnFinished(SimpleAnimation obj)
    {
        // The brain is enabled only for a spawn whose agent still exists and is not dead.
        if (m_mode == Mode.Spawn && m_agent != null && m_agent.TryGetComponent(out Health health) && !health.IsDead)
        {
            m_agent.Brain.enabled = true;
        }

        m_agent = null;
        // Runs after either animation ends, whatever the mode.
        m_pooled.Stop();
    }

    public class Data : DataComponent
    {
        public ObjectReference Agent;
        public Mode Mode;
        public float NormalizedTime;
    }

    void IPersistentBehaviourBase<Data>.Save(Data data)
    {
        data.Agent = m_agent.SaveReference();
        data.Mode = m_mode;
        data.NormalizedTime = GetAnimation(m_mode).NormalizedTime;
    }

    void IPersistentBehaviourLateLoad<Data>.LateLoad(Data data)
    {
        m_agent = data.Agent.LoadReference<Agent>();
        m_mode = data.Mode;
        NetworkServer.Spawn(netIdentity);

        var anim = GetAnimation(m_mode);
        anim.Play();
        anim.NormalizedTime = data.NormalizedTime;

        // The remaining delay subtracts the time already played. For example, with a 0.5 second
        // delay and 0.2 seconds of animation played, the timer fires after 0.3 seconds.
        if (m_agent != null)
        {
            // The agent is hidden until the resumed timer handles it; a spawning agent reappears
            // when the timer fires.
            m_agent.gameObject.SetActive(false);
            float delay = m_mode == Mode.Spawn ? m_agentSpawnTime : m_agentDespawnTime;
            this.OnUpdate(delay - (float)anim.Time, s => s.OnTimerElapsed());
        }
    }
}
