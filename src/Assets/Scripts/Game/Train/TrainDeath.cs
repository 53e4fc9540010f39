/*
 * Handles this train's DeathEvent, subscribing while enabled. On death it switches two Behaviour
 * sets by hull state, then waits m_delay seconds. After that, on the server only, it raises
 * ExplosionHappening, marks the train's location as an occupied landing site and destroys the
 * despawn objects.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class TrainDeath : MonoBehaviour
{
	[SerializeField, NotNull, Tooltip("Components enabled on death")]
	private Behaviour[] m_enabled = EmptyArray<Behaviour>.Value;

	[SerializeField, NotNull, Tooltip("Components disabled on death")]
	private Behaviour[] m_disabled = EmptyArray<Behaviour>.Value;

	[SerializeField, NotNull, Tooltip("Objects to be despawn")]
	private GameObject[] m_despawnObjects = EmptyArray<GameObject>.Value;

	[SerializeField, Tooltip("Delay in seconds before the drillship gets destroyed")]
	private float m_delay = 16.0f;

	[NotNull, SerializeField]
	private TrainRuntime m_runtime;

	[NotNull, SerializeField]
	private Train m_train;

	[NotNull, SerializeField]
	private GameObjectEvents m_events;

	private float m_delayStartTime;

	private EventInstance<DeathEvent> m_deathEvent;

	private EventHandler<DeathEvent> m_deathHandler;

	public UnityEvent ExplosionHappening;

	private void OnEnable()
	{
		// Kept in a field so the same delegate instance is passed to Unsubscribe.
		m_deathHandler = OnDeath;
		m_deathEvent = m_events.GetEvent<DeathEvent>();
		m_deathEvent.Subscribe(m_deathHandler);

		// Also run on enable, so a train enabled with zero hull shows its dead state without a new
		// event.
		SetObjectsActive();
	}

	private void OnDisable()
	{
		if (!m_deathEvent.IsNull)
		{
			m_deathEvent.Unsubscribe(m_deathHandler);
		}
	}

	private void SetObjectsActive()
	{
		// Example: with Hull 0 on a destructible drillship, m_enabled turns on and m_disabled off;
		// an indestructible drillship keeps the alive set.
		bool active = m_runtime.Hull == 0 && !m_runtime.Drillship.Indestructible;

		foreach (Behaviour component in m_enabled)
		{
			component.enabled = active;
		}

		foreach (Behaviour component in m_disabled)
		{
			component.enabled = !active;
		}
	}

	private void OnDeath(DeathEvent deathEvent)
	{
		SetObjectsActive();
		m_delayStartTime = GameTime.Now.Value;
		this.OnUpdate(m_delay, _ => AfterDelay());
	}

	private void AfterDelay()
	{
		// The delay runs everywhere, but only the server raises the event, records the site and
		// destroys objects.
		if (NetworkServer.active)
		{
			ExplosionHappening.Invoke();
			LandingSiteOccupancy.AddOccupiedSite(m_train.Location);

			for (var i = 0; i < m_despawnObjects.Length; i++)
			{
				Destroy(m_despawnObjects[i]);
			}
		}
	}
}
