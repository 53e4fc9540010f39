/*
 * Runs client-side prediction with server reconciliation for one networked player, and smooths its
 * movement for other clients. Each fixed step, StepSimulation takes one of three paths. The server
 * simulates either its own input or the next queued client input, and returns state to the owner.
 * The owning client predicts, records input and state pairs, replays them when a server state
 * disagrees, and sends its recent inputs. Other clients blend buffered snapshots. Frame indices
 * are bytes that wrap at 256, and subclasses supply input, simulation and state handling.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using static UnityEngine.Networking.LogFilter;

public abstract class NetworkPlayerTransform<TInput, TState> : NetworkInterpolationBase where TInput : struct, INetworkPlayerInput<TInput> where TState : struct, INetworkSerializable {
	[SerializeField]
	[Tooltip("Send interval for interpolated states")]
	private float m_sendInterval = 0.1f;

	private ClientInterpolationQueue<TState> m_clientInterpolation = new ClientInterpolationQueue<TState>();

	private ClientMovementHistory<TInput, TState> m_clientHistory = new ClientMovementHistory<TInput, TState>();
	private ServerInputHistory<TInput> m_serverHistory = new ServerInputHistory<TInput>();

	/// <summary>
	/// On the server this holds the frame number of the input just simulated. State replies
	/// therefore echo the client's own frame numbering.
	/// </summary>
	private byte m_serverFrameIndex;
	private TState m_lastSimulatedState;

	private float m_elapsed;

	protected abstract TInput CurrentInput { get; }

	protected abstract void SetState(in TState state);
	protected abstract void SetInterpolatedState(in TState from, in TState to, float t);
	protected abstract bool Equals(in TState local, in TState server);
	protected abstract void Simulate(in TInput input, out TState state);

	public float SendInterval => m_sendInterval;

	[DisplayPlay]
	public int ServerCommandFrames => m_serverHistory.BufferSize;
	[DisplayPlay]
	public int ServerMissingInput => m_serverHistory.MissingInputCount;

	[DisplayPlay]
	public int ClientHistorySize => m_clientHistory.Count;
	[DisplayPlay]
	public float ClientTimeScale => Time.timeScale;
	[DisplayPlay]
	public byte ClientMispredictions { get; set; }

	[DisplayPlay]
	public float InterpolationTimeScale => m_clientInterpolation.TimeScale;
	[DisplayPlay]
	public int InterpolationBufferSize => m_clientInterpolation.Count;
	[DisplayPlay]
	public byte InterpolationMissingData { get; set; }

	public TState LastSimulatedState => m_lastSimulatedState;

	/// <summary>
	/// Clears all three buffers so frames left over from a previous enabled period are never
	/// matched or replayed.
	/// </summary>
	protected virtual void OnEnable() {
		m_clientHistory.Clear();
		m_clientInterpolation.Clear();
		m_serverHistory.Clear();
	}

	protected virtual void OnDisable() {
		if (NetworkServer.active) {
			// Tells remote observers to stop interpolating, so they snap to a final state instead
			// of waiting for more snapshots.
			NetworkInterpolationBase.m_interpolationEnd.SendToObservers(this, this.netIdentity, ignoreObserver: null, remoteOnly: true);
		}
	}

	/// <summary>
	/// Expects one call per fixed step, because timing comes from Time.fixedDeltaTime.
	/// </summary>
	public virtual void StepSimulation() {
		if (NetworkServer.active) {
			TInput currentInput;
			if (netIdentity.hasAuthority) {
				// A server-owned object never receives client commands, so any buffered input is
				// discarded and the frame counter advances locally.
				m_serverHistory.Clear();
				currentInput = this.CurrentInput;
				m_serverFrameIndex++;
			} else if (m_serverHistory.HasInput) {
				m_serverHistory.Pop(out m_serverFrameIndex, out currentInput);
			} else {
				// With no buffered input the server still simulates, using default input, and the
				// frame index stays unchanged.
				currentInput = default;
			}

			Simulate(currentInput, out m_lastSimulatedState);

			// The authoritative state goes only to the owning connection, and only while further
			// input is still buffered after the pop.
			if (!netIdentity.hasAuthority && m_serverHistory.HasInput && (this.netIdentity.clientAuthorityOwner ?? this.netIdentity.connectionToClient) is NetworkConnection clientAuthorityOwner) {
				m_state.SendToObserver(this, this.netIdentity, clientAuthorityOwner);
			}

			m_elapsed += Time.fixedDeltaTime;
			if (m_elapsed > m_sendInterval) {
				// Subtracting the interval instead of zeroing keeps the leftover time. With
				// 0.02-second steps and a 0.1-second interval, the average send rate stays near
				// the interval.
				m_elapsed -= m_sendInterval;
				NetworkInterpolationBase.m_interpolation.SendToObservers(this, this.netIdentity, ignoreObserver: this.netIdentity.clientAuthorityOwner ?? this.netIdentity.connectionToClient, remoteOnly: true);
			}
		} else {
			if (netIdentity.hasAuthority) {
				var input = this.CurrentInput;
				// On a mismatch the client adopts the server state and re-simulates every stored
				// input in order. This overwrites the stored predictions, so later comparisons use
				// the corrected states.
				if (m_clientHistory.TryPopServerState(out var localState, out var serverState) && !Equals(in localState, in serverState)) {
					ClientMispredictions++;
					SetState(in serverState);

					int count = m_clientHistory.Count;
					for (int i = 0; i < count; i++) {
						ref var tuple = ref m_clientHistory[i];
						Simulate(tuple.input, out tuple.state);
					}
				}
				Simulate(in input, out m_lastSimulatedState);
				m_clientHistory.PushCommandFrame(input, m_lastSimulatedState);
				m_inputCommand.SendToServer(this, this.netIdentity);
			} else {
				m_clientHistory.Clear();

				// Advances the blend by fixedDeltaTime / sendInterval per step; for example 0.02 /
				// 0.1 moves 0.2 of a snapshot gap.
				if (m_clientInterpolation.TryGetStates(Time.fixedDeltaTime / m_sendInterval, out var from, out var to, out var t)) {
					SetInterpolatedState(in from, in to, t);
				} else {
					InterpolationMissingData++;
				}
			}
		}
	}

	/// <summary>
	/// Writes the newest frame index and the count. The newest input follows in full, then each
	/// older input as a diff against the next newer one.
	/// </summary>
	protected override void WriteCommands(NetworkWriter writer) {
		writer.WriteByte(m_clientHistory.CurrentFrameIndex);
		writer.WriteByte((byte)m_clientHistory.Count);

		var last = m_clientHistory[m_clientHistory.Count - 1].input;
		last.Serialize(writer);

		for (int i = m_clientHistory.Count - 2; i >= 0; i--) {
			var next = m_clientHistory[i].input;
			next.SerializeDiff(last, writer);
			last = next;
		}
	}

	protected override void ReadCommands(NetworkMessage netMsg) {
		if (netMsg.conn == (netIdentity.clientAuthorityOwner ?? netIdentity.connectionToClient)) {
			byte frameIndex = netMsg.reader.ReadByte();
			int count = netMsg.reader.ReadByte();

			TInput first = default;
			first.Deserialize(netMsg.reader);
			m_serverHistory.Set(frameIndex, first);

			var last = first;
			for (int i = 1; i < count; i++) {
				// Walks backwards from the newest frame. Byte decrement wraps, so frame 0 is
				// followed by 255.
				frameIndex--;

				var next = default(TInput);
				next.DeserializeDiff(last, netMsg.reader);
				m_serverHistory.Set(frameIndex, next);

				last = next;
			}
		} else {
			Debug.LogError($"Server received input commands from non-owner, netId:{netIdentity.netId}, object:{this.gameObject.name}, client:{netMsg.conn}, owner:{netIdentity.clientAuthorityOwner}", this.gameObject);
		}
	}

	protected override void WriteState(NetworkWriter writer) {
		// A negative value reports inputs the server lacked, and a positive value reports its
		// buffered surplus. The range is clamped to -127..127, so missing 3 gives -3 and a buffer
		// of 4 gives 4.
		sbyte frameDelta = (sbyte)Mathf.Clamp(m_serverHistory.MissingInputCount > 0 ? -m_serverHistory.MissingInputCount : m_serverHistory.BufferSize, sbyte.MinValue + 1, sbyte.MaxValue);

		writer.WriteByte(m_serverFrameIndex);
		writer.WriteSByte(frameDelta);
		m_lastSimulatedState.Serialize(writer);
	}

	protected override void ReadState(NetworkMessage netMsg) {
		var serverState = new TState();

		byte frameIndex = netMsg.reader.ReadByte();
		sbyte frameDelta = netMsg.reader.ReadSByte();
		serverState.Deserialize(netMsg.reader);
		m_clientHistory.PushServerState(frameIndex, serverState);

		// Scales client time from the server's buffer report: delta 7 gives 0.9 and slows the
		// client, while -2 gives 1.05 and -8 gives 1.1.
		if (frameDelta > 10) {
			Time.timeScale = 0.75f;
		} else if (frameDelta > 5) {
			Time.timeScale = 0.9f;
		} else if (frameDelta > 1) {
			Time.timeScale = 0.99f;
		} else if (frameDelta == 1) {
			Time.timeScale = 1.01f;
		} else if (frameDelta == 0) {
			Time.timeScale = 1.01f;
		} else if (frameDelta > -5) {
			Time.timeScale = 1.05f;
		} else {
			Time.timeScale = 1.1f;
		}
	}

	protected override void WriteInterpolation(NetworkWriter writer) {
		m_lastSimulatedState.Serialize(writer);
	}

	protected override void ReadInterpolation(NetworkMessage netMsg, bool interpolationEnd) {
		TState value = new TState();
		value.Deserialize(netMsg.reader);

		if (interpolationEnd) {
			// The end message clears the queue and snaps to the received state by passing it as
			// both endpoints with t of 0.
			m_clientInterpolation.Clear();
			SetInterpolatedState(in value, in value, 0);
		} else {
			m_clientInterpolation.Push(value, interpolationEnd);
		}
	}
}
