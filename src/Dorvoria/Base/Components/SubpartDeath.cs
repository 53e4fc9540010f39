/*
 * When m_events raises a DeathEvent, replaces the contents of the parent's SubpartSlot with
 * m_destroyedVariant. The slot is emptied if no variant is set. The subscriber is initialised once
 * in Awake and subscribed only while the component is enabled.
 */
using JetBrains.Annotations;
using UnityEngine;

[DefaultExecutionOrder(100)]
public class SubpartDeath : MonoBehaviour
{
    [SerializeField]
    private ItemDefinition m_destroyedVariant;

    [NotNull, SerializeField]
    private GameObjectEvents m_events;

    private EventSubscriber<DeathEvent> m_death;

    #region Messages

    private void Awake()
    {
        m_death.Init(m_events, OnDeath);
    }

    private void OnEnable()
    {
        m_death.Subscribe();
    }

    private void OnDisable()
    {
        m_death.Unsubscribe();
    }

    #endregion

    #region Event Handlers

    protected virtual void OnDeath(DeathEvent obj)
    {
        if (transform.parent.gameObject.TryGetComponentSafe(out SubpartSlot slot))
            slot.SetSubpart(m_destroyedVariant, null);
    }

    #endregion
}
