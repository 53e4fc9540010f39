/*
 * A networked ore deposit holds a yield of one ore item and destroys itself once the yield reaches
 * zero or a single hit exceeds the destruction threshold. A yield of -1 means not yet assigned,
 * and Awake then rolls one. OnEnable registers the part for tracking and damage, then either
 * removes it or queues it for observer updates. OnCheckObserver limits which connections see it,
 * and Save and Load move ore and yield through persistence, with loading routed through
 * SetDeposit.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class ScrappablePart : NetworkBehaviour, IPersistentBehaviour<DataOreDepositLocation>, IDeposit, IHitTarget
{
    #region Public Fields
    [SerializeField]
    [Tooltip("The richness of the deposit")]
    int m_minYield = 1;
    [SerializeField]
    [Tooltip("The richness of the deposit")]
    int m_maxYield = 1;
    [SerializeField]
    float m_miningSpeed = 1f;
    [SerializeField]
    [Tooltip("The item which represents the ore")]
    private ItemDefinition m_ore;
    [SerializeField]
    [Tooltip("The damage which destroys the object instantly")]
    float m_destructionThreshold = 1000;
    [SerializeField]
    [Tooltip("Distance at which is the object visible in multiplayer")]
    float m_syncDistance = 220f;
    [NotNull]
    [SerializeField]
    private GameObjectEvents m_events;
    #endregion

    #region Private Fields
    /// <summary>
    /// One queue is shared by every part, and the accessor hands it a reference to each instance's
    /// m_inQueue flag.
    /// </summary>
    private static ObserverUpdateQueue<ScrappablePart> m_queue = new ObserverUpdateQueue<ScrappablePart>(x => ref x.m_inQueue, 1.0f);

    private int m_yield = -1;
    private bool m_inQueue = default;
    private EventSubscriber<DamageEvent> m_damage = default;
    #endregion

    #region Main Properties
    /// <summary>
    /// Mined ore
    /// </summary>
    public ItemDefinition Ore => m_ore;
    /// <summary>
    /// The cell yield
    /// </summary>
    public int Yield
    {
        get => m_yield;
        set => SetDeposit(m_ore, value);
    }
    public int MinYield => m_minYield;
    public int MaxYield => m_maxYield;
    /// <summary>
    /// An unassigned yield falls back to MaxYield. For example, a yield of -1 with a MaxYield of 3
    /// gives true, and a yield of 0 gives false.
    /// </summary>
    public bool HasOre => m_yield >= 0 ? m_yield > 0 : m_maxYield > 0;
    /// <summary>
    /// Mining speed modifier
    /// </summary>
    public float MiningSpeed => m_miningSpeed;
    #endregion


    #region Main Methods
    void Awake()
    {
        m_damage.Init(m_events, OnDamage);

        if (m_yield < 0)
        {
            // The integer overload of Random.Range excludes its maximum, so the +1 makes MaxYield
            // reachable. A range of 1..3 can give 1, 2 or 3.
            m_yield = UnityEngine.Random.Range(MinYield, MaxYield + 1);
        }
    }

    void OnEnable()
    {
        TrackingHandler<ScrappablePart>.AddInstance(this);
        m_damage.Subscribe();

        // A part enabled with nothing left, for example after rolling 0 when MinYield is 0,
        // removes itself immediately.
        if (m_yield <= 0)
            OnScrapped();
        else
            m_queue.Enqueue(this);
    }

    void OnDisable()
    {
        m_damage.Unsubscribe();
        TrackingHandler<ScrappablePart>.RemoveInstance(this);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WritePackedUInt32((uint)m_yield);
        writer.SerializeDefinition(m_ore);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        m_yield = (int)reader.ReadPackedUInt32();
        m_ore = (ItemDefinition)reader.DeserializeDefinition();
    }

    public override bool OnCheckObserver(NetworkConnection conn, bool currentlyVisible)
    {
        GameObject player;
        // The part is visible only while it has ore, the player is not on the AgentInside layer,
        // and the player is in range. Once visible, the range grows by the hysteresis distance,
        // for example 220 plus that extra, so a player at the edge does not toggle visibility.
        return
            m_yield > 0 &&
            m_ore != null &&
            conn.TryGetPlayer(out player) &&
            player.layer != Layers.AgentInside &&
            conn.IsWithinDistance(transform, m_syncDistance + (currentlyVisible ? GlobalConfig<GameplayConfig>.Value.SyncHysteresisDistance : 0f));
    }

    /// <summary>
    /// Set the deposit
    /// </summary>
    public void SetDeposit(ItemDefinition ore, int yield)
    {
        m_ore = ore;
        m_yield = yield;

        // Yield that is zero or below, or a null ore, destroys the part instead of publishing it.
        if (m_yield <= 0 || m_ore == null)
            OnScrapped();
        else
        {
            // All dirty bits are set so that the whole state is sent again.
            SetDirtyBit(~0u);
            gameObject.SetActive(true);
            m_queue.Enqueue(this);
        }
    }

    private void OnDamage(DamageEvent obj)
    {
        // The comparison is strictly greater, so damage equal to the threshold does not destroy
        // the part.
        if (obj.Damage > m_destructionThreshold)
            OnScrapped();
    }

    private void OnScrapped()
    {
        // Yield is zeroed first because Destroy is deferred, which makes HasOre and
        // OnCheckObserver report empty in the meantime.
        m_yield = 0;
        Destroy(gameObject);
    }

    void IPersistentBehaviourBase<DataOreDepositLocation>.Save(DataOreDepositLocation data)
    {
        data.Ore = Ore;
        data.Yield = Yield;
    }

    void IPersistentBehaviour<DataOreDepositLocation>.Load(DataOreDepositLocation data)
    {
        // The saved yield is rounded with Mathf.RoundToInt, and an empty save destroys the part.
        SetDeposit(data.Ore, Mathf.RoundToInt(data.Yield));
    }
    #endregion
}
