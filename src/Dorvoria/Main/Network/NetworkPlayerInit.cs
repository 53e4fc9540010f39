/*
 * Turns each configured object on or off according to whether the player is local or remote, and
 * alive or dead. CurrentState combines isLocalPlayer and Health.IsDead into one flag from each
 * pair. UpdateState checks every element against that state. It runs again wherever the result
 * could change: on enable, in the server, client, authority and local-player start and stop
 * callbacks, on death and respawn events, and after a persistent load. The event subscribers are
 * bound once in Awake and subscribed only while the component is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

public class NetworkPlayerInit : NetworkBehaviour, IPersistentBehaviourPostLoad {
	[SerializeField]
	[ReorderableList(Draggable = true, SingleLine = true, Widths = new float[] { 0.65f, 0.35f })]
	private Element[] m_elements = Array.Empty<Element>();

	[NotNull]
	[SerializeField]
	private Health m_health;

	[NotNull]
	[SerializeField]
	private GameObjectEvents m_events;

	private EventSubscriber<DeathEvent> m_death;
	private EventSubscriber<RespawnEvent> m_respawn;

	/// <summary>
	/// Subscribers must be bound here before OnEnable subscribes them.
	/// </summary>
	private void Awake() {
		m_death.Init(m_events, OnDeath);
		m_respawn.Init(m_events, OnRespawn);
	}

	private void OnEnable() {
		m_death.Subscribe();
		m_respawn.Subscribe();
		UpdateState();
	}

	private void OnDisable() {
		m_respawn.Unsubscribe();
		m_death.Unsubscribe();
	}

	[Serializable]
	public struct Element {
		[NotNull]
		public Object Object;
		public ObjectFlags ActiveWhen;

		public override string ToString() => $"{ActiveWhen}: {Object}";
	}

	/// <summary>
	/// Bit flags: an element may require one flag, one flag from each pair, or none (Always).
	/// </summary>
	public enum ObjectFlags {
		Always = 0,
		Local = 1 << 0,
		Remote = 1 << 1,
		Alive = 1 << 2,
		Dead = 1 << 3,
		LocalAlive = Local | Alive,
		LocalDead = Local | Dead,
		RemoteAlive = Remote | Alive,
		RemoteDead = Remote | Dead
	}

	[DisplayPlay]
	public ObjectFlags CurrentState => (m_health.IsDead ? ObjectFlags.Dead : ObjectFlags.Alive) | (isLocalPlayer ? ObjectFlags.Local : ObjectFlags.Remote);

	public override void OnStartServer() {
		base.OnStartServer();
		UpdateState();
	}

	public override void OnStartClient() {
		base.OnStartClient();
		UpdateState();
	}

	public override void OnStartAuthority() {
		base.OnStartAuthority();
		UpdateState();
	}

	public override void OnStopAuthority() {
		base.OnStopAuthority();
		UpdateState();
	}

	public override void OnStartLocalPlayer() {
		base.OnStartLocalPlayer();
		UpdateState();
	}

	[Button(ButtonFlags.PlayMode)]
	private void Editor_Kill() {
		gameObject.Raise(new DamageEvent(1_000_000, DamageType.Unknown, this.transform.position, this.transform.forward, this.gameObject, null));
	}

	private void OnDeath(DeathEvent obj) {
		UpdateState();
	}

	private void OnRespawn(RespawnEvent eventArgs) {
		UpdateState();
	}

	private void UpdateState() {
		foreach (Element element in m_elements) {
			// An element is active only when every one of its flags is present in the current
			// state. Always (0) therefore matches any state. For LocalDead against Local|Alive,
			// the AND gives Local, which is not equal to LocalDead, so the object is disabled. A
			// mask holding both Local and Remote can never match.
			bool active = (element.ActiveWhen & this.CurrentState) == element.ActiveWhen;
			element.Object.SetActive(active);
		}
	}

	void IPersistentBehaviourPostLoad.PostLoad() {
		UpdateState();
	}
}
