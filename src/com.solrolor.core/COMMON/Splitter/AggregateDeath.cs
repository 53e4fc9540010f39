/*
 * Treats a group of child Health components as one entity that dies only when all of them are
 * dead. While enabled it subscribes to each child's death event, and on any child death it checks
 * the whole group. The first time all are dead, it records the state, switches the object list,
 * raises its own DeathEvent and invokes the death effect. OnEnable and Start only sync the state
 * and visuals without raising anything, so a group that starts already dead switches silently.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[DefaultExecutionOrder(100)]
public class AggregateDeath : MonoBehaviour
{
    [SerializeField, NotNull, ValidateComponents] private GameObjectEvents m_events;
    [SerializeField, ObjectList("Enabled when dead", "Enabled when alive")] private ObjectList m_objectList = ObjectList.Empty;
    [SerializeField, NotNull] private Health[] m_children = EmptyArray<Health>.Value;
    [SerializeField] private UnityEvent m_deathEffect;

    private EventHandler<DeathEvent> m_onChildDeath;
    private EventInstance<DeathEvent>[] m_childrenDied = EmptyArray<EventInstance<DeathEvent>>.Value;
    private bool m_isDead;

    [Display(35)] public bool IsDead => m_isDead;
    public ArrayReader<Health> Children => m_children;

    private void Awake()
    {
        // Cached so the same delegate instance is subscribed and unsubscribed on every enable and
        // disable.
        m_onChildDeath = OnChildDeath;

        Array.Resize(ref m_childrenDied, m_children.Length);

        for (var i = 0; i < m_children.Length; i++)
        {
            m_childrenDied[i].Init(m_children[i].Events);
        }
    }

    private void OnEnable()
    {
        for (var i = 0; i < m_childrenDied.Length; i++)
        {
            m_childrenDied[i].Subscribe(m_onChildDeath);
        }

        SetIsDead(CheckIsDead());
    }

    private void OnDisable()
    {
        for (var i = 0; i < m_childrenDied.Length; i++)
        {
            m_childrenDied[i].Unsubscribe(m_onChildDeath);
        }
    }

    private void Start()
    {
        SetIsDead(CheckIsDead());
    }

    private void OnChildDeath(DeathEvent evt)
    {
        // The m_isDead guard fires the event and the effect once, until OnEnable or Start find a
        // living child and reset the state.
        if (!m_isDead && CheckIsDead())
        {
            SetIsDead(true);

            m_events.Raise(new DeathEvent());
            m_deathEffect.Invoke();
        }
    }

    private bool CheckIsDead()
    {
        // An empty children array counts as dead.
        for (var i = 0; i < m_children.Length; i++)
        {
            if (!m_children[i].IsDead)
            {
                return false;
            }
        }

        return true;
    }

    private void SetIsDead(bool newIsDead)
    {
        m_isDead = newIsDead;
        m_objectList.Enable(m_isDead);
    }
}
