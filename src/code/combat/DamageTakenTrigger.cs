/*
 * Invokes a UnityEvent when damage arriving through the assigned GameObjectEvents comes from a
 * selected source. Each DamageEvent is mapped to at most one SourceType, by damage type first and
 * then by the tool user, and Handle tests it against the serialized flag mask.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class DamageTakenTrigger : MonoBehaviour
{
    [SerializeField] private SourceType m_source;
    [SerializeField] private UnityEvent m_damageTaken;
    [SerializeField, NotNull] private GameObjectEvents m_events;

    private EventSubscriber<DamageEvent> m_damage;

    private void Awake()
    {
        m_damage.Init(m_events, OnDamage);
    }

    private void OnEnable()
    {
        m_damage.Subscribe();
    }

    private void OnDisable()
    {
        m_damage.Unsubscribe();
    }

    private void OnDamage(DamageEvent eventArgs)
    {
        // Eruption and Lava are matched by damage type and return before any tool user is looked
        // at.
        if (eventArgs.DamageType == DamageType.Eruption)
        {
            Handle(SourceType.BlastWave);
            return;
        }

        if (eventArgs.DamageType == DamageType.Lava)
        {
            Handle(SourceType.Lava);
            return;
        }

        // The first matching branch wins, so the local player reports only LocalPlayer, never
        // Player; a user matching no branch invokes nothing.
        if (eventArgs.TryGetToolUser(out var user))
        {
            // Check if Local player
            if (user.gameObject == Player.Local)
            {
                Handle(SourceType.LocalPlayer);
            }
            else if (user.TryCast(out Turret _))
            {
                Handle(SourceType.Turret);
            }
            else if (user.TryGetComponentSafe<UnityEngine.AI.NavMeshAgent>(out _))
            {
                Handle(SourceType.Npc);
            }
            else if (user.TryGetComponentSafe<Player>(out _))
            {
                Handle(SourceType.Player);
            }
        }

    }

    private void Handle(SourceType type)
    {
        // Example: m_source = Player | Turret = 9; Turret (8) gives 9 & 8 = 8 and invokes,
        // LocalPlayer (2) gives 0 and does not.
        if ((m_source & type) != 0)
        {
            m_damageTaken.Invoke();
        }
    }

    [Flags]
    public enum SourceType
    {
        None = 0,
        Player = 1 << 0,
        LocalPlayer = 1 << 1,
        Npc = 1 << 2,
        Turret = 1 << 3,
        Lava = 1 << 4,
        BlastWave = 1 << 5,
    }
}
