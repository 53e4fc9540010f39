/*
 * On a DeathEvent from the assigned events, starts a coroutine that waits one frame, then the
 * configured delay, and then deactivates or destroys this GameObject.
 */
using System.Collections;
using UnityEngine;

public class DeathDestroy : MonoBehaviour
{
    public enum DestroyType
    {
        Destroy,
        Deactivate
    }

    [SerializeField, Tooltip("How to destroy the object")] 
    private DestroyType m_destroyType;

    [SerializeField, Tooltip("Time in seconds before object is removed")] 
    private float m_delay;

    [SerializeField, NotNull]
    private GameObjectEvents m_events;

    private EventSubscriber<DeathEvent> m_death;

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

    private void OnDeath(DeathEvent obj)
    {
        StartCoroutine(Death());
    }

    private IEnumerator Death()
    {
        // Wait a frame for event actions to be taken after death
        yield return null;
        // Even with a delay of 0, removal happens no earlier than the frame after the death event.
        yield return new WaitForSeconds(m_delay);
        Execute();
    }

    /// <summary>
    /// Virtual so derived types can replace how the object is removed.
    /// </summary>
    protected virtual void Execute()
    {
        if (m_destroyType == DestroyType.Deactivate)
        {
            gameObject.SetActive(false);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
