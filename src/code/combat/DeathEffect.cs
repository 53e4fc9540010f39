/*
 * On a DeathEvent from the assigned events, disables and enables the listed objects and spawns
 * copies of the listed prefabs at this transform; an editor button can raise a DeathEvent to try
 * it.
 */
using UnityEngine;

public class DeathEffect : MonoBehaviour
{
    /// <summary>
    /// GameObjects which will be enabled on death
    /// </summary>
    [Tooltip("GameObjects or components which get enabled on death.")]
    public Object[] EnabledObjects = EmptyArray<Object>.Value;

    /// <summary>
    /// GameObjects which will be spawned on death
    /// </summary>
    [Tooltip("GameObjects that are instantiated on death.")]
    public GameObject[] InstantiatedObjects = EmptyArray<GameObject>.Value;

    /// <summary>
    /// GameObjects which will be disabled on death
    /// </summary>
    [Tooltip("GameObjects or components which get disabled on death.")]
    public Object[] DisabledObjects = EmptyArray<Object>.Value;

    [NotNull, SerializeField]
    private GameObjectEvents m_events;

    private EventSubscriber<DeathEvent> m_death;

    /// <summary>
    /// Runs in the editor when the component is added or reset, filling m_events from this
    /// GameObject when it has one.
    /// </summary>
    private void Reset()
    {
        TryGetComponent(out m_events);
    }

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

    [Button((ButtonFlags)7, null, "Simulates object death by raising DeathEvent", 48)]
    private void Editor_Die()
    {
        gameObject.Raise(new DeathEvent(gameObject, DamageType.Unknown));
    }

    /// <summary>
    /// Disabling comes before enabling, so an object in both lists ends up active.
    /// </summary>
    private void OnDeath(DeathEvent death)
    {
        ((System.ReadOnlySpan<Object>)DisabledObjects).SetActive(false);
        ((System.ReadOnlySpan<Object>)EnabledObjects).SetActive(true);

        foreach (var instanced in InstantiatedObjects)
        {
            // Copies are created unparented at this object's position and rotation.
            Instantiate(instanced, transform.position, transform.rotation);
        }
    }
}
