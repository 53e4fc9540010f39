/*
 * Listens for AttackMoveEvent and invokes a UnityEvent when the move at the event's index in the
 * assigned move set is one of the configured definitions. The Validate properties are editor
 * checks for at least one definition and for no null entries.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class AttackMoveTrigger : EventHandlerBehaviour<AttackMoveEvent>
{
    [SerializeField, NotNull, Tooltip("Attack move definitions that this trigger reacts to")]
    private AttackMoveDefinition[] m_attackMoveDefinitions = EmptyArray<AttackMoveDefinition>.Value;

    [SerializeField, NotNull] private AttackMoveSet m_attackMoveSet;
    [SerializeField, FormerlySerializedAs("m_attackMoveTrigger"), Tooltip("Event raised when attack move is triggered")] private UnityEvent m_event;

    [Validate("There sould be at least one AttackMoveDefinition")]
    public bool HasADefinition => m_attackMoveDefinitions.Length > 0;

    [Validate("There can't be a null in the array")]
    public bool ContainsNull => !m_attackMoveDefinitions.Contains(null);

    protected override void OnEvent(AttackMoveEvent args)
    {
        // The index is used directly on Moves, so it must lie within the move set's range.
        if (m_attackMoveDefinitions.Contains(m_attackMoveSet.Moves[args.AttackMoveIndex]))
        {
            m_event.Invoke();
        }
    }
}
