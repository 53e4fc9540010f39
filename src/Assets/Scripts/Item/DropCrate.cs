/*
 * Networked loot crate whose lifetime is held in a DecayBehaviour. On the server, a coroutine
 * checks every half second. While anyone uses the crate, decay progress is held at 0. The crate is
 * destroyed across the network once decay reaches 1, or once it has no users and an empty
 * inventory. Damage pushes decay forward in proportion to max HP, and a death event destroys the
 * crate at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class DropCrate : NetworkBehaviour, IHitTarget
{
    [NotNull, SerializeField] private Inventory m_inventory;
    [NotNull, SerializeField] private ActiveUsers m_users;
    [NotNull, SerializeField] private Rigidbody m_rigidBody;
    [NotNull, SerializeField] private GameObjectEvents m_events;
    [NotNull, SerializeField] private DecayBehaviour m_decay;
    [SerializeField] private float m_maxHp = 100;
    [SerializeField, Tooltip("Weight when randomly choosing which prefab to spawn")] private float m_weight = 1;
    
    private float m_centerOfMassOffset;
    private EventSubscriber<DamageEvent> m_onDamage;
    private EventSubscriber<DeathEvent> m_onDeath;

    public Inventory Inventory => m_inventory;
    public float Weight => m_weight;
    public float LifeProgress => m_decay.LifeProgress;
    public int UserCount => m_users.UserCount;
    public Sprite FirstItemSprite => m_inventory.FirstItemSprite;
    
    private void Awake()
    {
        m_onDamage.Init(m_events, OnDamage);
        m_onDeath.Init(m_events, OnDeath);
        m_rigidBody.centerOfMass = new Vector3(0, m_centerOfMassOffset, 0);
    }

    protected override void Reset()
    {
        base.Reset();
        TryGetComponent(out m_inventory);
    }

    private void OnEnable()
    {
        m_onDamage.Subscribe();
        m_onDeath.Subscribe();
    }

    private void OnDisable()
    {
        m_onDamage.Unsubscribe();
        m_onDeath.Unsubscribe();
    }
    
    public override void OnStartServer()
    {
        base.OnStartServer();
        // The decay loop runs only on the server, and its NetworkServer.Destroy removes the crate
        // on clients too.
        StartCoroutine(DecayRoutine());
    }

    private void OnDamage(DamageEvent eventArgs)
    {
        // Only the server applies damage, and non-positive damage is ignored.
        if (NetworkServer.active && eventArgs.Damage > 0)
        {
            // Damage becomes a fraction of max HP. With m_maxHp 100, a 25-damage hit adds 0.25, so
            // four such hits reach 1 and end DecayRoutine at its next check, unless a user is
            // present.
            var hpDelta = eventArgs.Damage / m_maxHp;
            m_decay.DecayProgress += hpDelta;
        }
    }

    private void OnDeath(DeathEvent eventArgs)
    {
        if (NetworkServer.active)
        {
            NetworkServer.Destroy(netIdentity);
        }
    }
    
    private IEnumerator DecayRoutine()
    {
        while (m_decay.DecayProgress < 1 && (m_users.UserCount > 0 || m_inventory.UsedSlotCount > 0))
        {
            yield return Yield.WaitForHalfSecond;
            // Progress, including damage taken, is reset to 0 at each check while at least one
            // user is present.
            m_decay.DecayProgress = m_users.UserCount > 0 ? 0 : m_decay.DecayProgress;
        }

        NetworkServer.Destroy(netIdentity);
    }
}
