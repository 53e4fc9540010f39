/*
 * Defines a base component with four static message proxies whose handlers call abstract read and
 * write methods, and a generic subclass that runs one fixed-step loop for both roles. On the
 * server each step simulates into m_serverCurrentState and, once enough fixed time has built up,
 * sends an interpolation message to remote observers. On clients each step asks the interpolation
 * queue for two states and a blend factor, moving forward by the fixed step taken as a fraction of
 * the send interval. Steps with no data are counted. Command and state serialization are empty
 * unless a subclass overrides them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using static UnityEngine.Networking.LogFilter;

[DisallowMultipleComponent]
public abstract class NetworkInterpolationBase : MonoBehaviour {
	[NotNull]
	[SerializeField]
	private NetworkIdentity m_identity;

	/// <summary>
	/// The only client-to-server proxy: type 76 is handled on the server and routed to
	/// ReadCommands.
	/// </summary>
	protected static MessageProxy<NetworkInterpolationBase> m_inputCommand = new MessageProxy<NetworkInterpolationBase>(76, true, (b, w) => b.WriteCommands(w), (b, r) => b.ReadCommands(r), channel: 1, debugName: "PlayerCommands");
	protected static MessageProxy<NetworkInterpolationBase> m_state = new MessageProxy<NetworkInterpolationBase>(77, false, (b, w) => b.WriteState(w), (b, r) => b.ReadState(r), channel: 1, debugName: "PlayerState");
	protected static MessageProxy<NetworkInterpolationBase> m_interpolation = new MessageProxy<NetworkInterpolationBase>(78, false, (b, w) => b.WriteInterpolation(w), (b, r) => b.ReadInterpolation(r, false), channel: 1, debugName: "EntityInterpolation");
	/// <summary>
	/// Shares the writer with the proxy above but is sent on channel 0, and its reader passes
	/// interpolationEnd as true.
	/// </summary>
	protected static MessageProxy<NetworkInterpolationBase> m_interpolationEnd = new MessageProxy<NetworkInterpolationBase>(79, false, (b, w) => b.WriteInterpolation(w), (b, r) => b.ReadInterpolation(r, true), channel: 0, debugName: "EntityInterpolationEnd");

	[RuntimeInitializeOnLoadMethod]
	private static void Init() {
	}

	public NetworkIdentity netIdentity => m_identity;

	protected abstract void WriteCommands(NetworkWriter writer);
	protected abstract void ReadCommands(NetworkMessage netMsg);
	protected abstract void WriteState(NetworkWriter writer);
	protected abstract void ReadState(NetworkMessage netMsg);
	protected abstract void WriteInterpolation(NetworkWriter writer);
	protected abstract void ReadInterpolation(NetworkMessage netMsg, bool interpolationEnd);
}

public abstract class NetworkInterpolation<TState> : NetworkInterpolationBase where TState : struct {
	[SerializeField]
	[Tooltip("Send interval for interpolated states")]
	private float m_sendInterval = 0.1f;

	protected ClientInterpolationQueue<TState> m_clientInterpolation = new ClientInterpolationQueue<TState>();

	protected TState m_serverCurrentState;

	/// <summary>
	/// Fixed time the server has built up since the last interpolation send.
	/// </summary>
	private float m_elapsed;

	public float SendInterval => m_sendInterval;
	[DisplayPlay]
	public float InterpolationTimeScale => m_clientInterpolation.TimeScale;
	[DisplayPlay]
	public int InterpolationBufferSize => m_clientInterpolation.Count;
	[DisplayPlay]
	public byte InterpolationMissingData { get; set; }
	public bool InterpolationFinished => m_clientInterpolation.HasFinished;

	protected void OnEnable() {
		// Drops states queued during an earlier activation so they are not blended after
		// re-enabling.
		m_clientInterpolation.Clear();
	}

	public virtual void StepSimulation() {
		if (NetworkServer.active) {
			Simulate(out m_serverCurrentState);

			m_elapsed += Time.fixedDeltaTime;
			// Subtracting the interval keeps any overshoot. With 0.03 s steps and a 0.1 interval,
			// the fourth step reaches 0.12, sends, and carries 0.02 forward.
			if (m_elapsed > m_sendInterval) {
				m_elapsed -= m_sendInterval;
				// remoteOnly skips local connections, so a host's own client receives no
				// interpolation from itself.
				NetworkInterpolationBase.m_interpolation.SendToObservers(this, this.netIdentity, ignoreObserver: null, remoteOnly: true);
			}
		} else {
			// The queue advances by a fraction of one send interval per step. A 0.02 s step with a
			// 0.1 interval moves 0.2 of the way between two states.
			if (m_clientInterpolation.TryGetStates(Time.fixedDeltaTime / m_sendInterval, out var from, out var to, out var t)) {
				SetInterpolatedState(in from, in to, t);
			} else {
				// Byte counter; after 255 it wraps back to 0.
				InterpolationMissingData++;
			}
		}
	}

	protected abstract void SetInterpolatedState(in TState from, in TState to, float t);
	protected abstract void Simulate(out TState state);

	protected override void WriteCommands(NetworkWriter writer) { }
	protected override void ReadCommands(NetworkMessage netMsg) { }
	protected override void WriteState(NetworkWriter writer) { }
	protected override void ReadState(NetworkMessage netMsg) { }
}
