/*
 * Keeps the client's predicted (input, state) for each command frame in a queue, counting pushes
 * with a wrapping byte index, and pairs server-confirmed states with the matching local entry.
 * PushCommandFrame appends a frame. PushServerState uses the distance between the local index and
 * the server's frame index to drop older entries, so the front of the queue becomes the matching
 * frame. TryPopServerState then returns that local state together with the server's.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Assertions;

public class ClientMovementHistory<TInput, TState> where TInput : struct where TState : struct {
	private ArrayQueue<(TInput input, TState state)> m_history = new ArrayQueue<(TInput input, TState state)>(60);
	private byte m_frameIndex;

	private bool m_hasServerState;
	private TState m_serverState;

	public byte CurrentFrameIndex => m_frameIndex;
	public int Count => m_history.Count;
	public ref (TInput input, TState state) this[int index] => ref m_history[index];

	public void Clear() {
		m_frameIndex = 0;
		m_hasServerState = false;
		m_serverState = default;
		m_history.Clear();
	}

	public bool TryGetLastState(out TInput input, out TState state) {
		if (m_history.Count > 0) {
			var item = m_history.Back;
			input = item.input;
			state = item.state;
			return true;
		}
		input = default;
		state = default;
		return false;
	}

	public void PushCommandFrame(TInput input, TState state) {
		if (m_history.Count >= 127) {
			m_history.Dequeue();
			// Not required to remove last server state because the frame index delta prevents simulation
			m_hasServerState = false;
		}
		m_history.Enqueue((input, state));
		m_frameIndex++;
	}

	public void PushServerState(byte frameIndex, TState state) {
		// Number of frames the server is behind the local index, wrapped into 0..255. Local 5 and
		// server 3 give 2.
		int delta = m_frameIndex - frameIndex;
		if (delta < 0) {
			delta += byte.MaxValue + 1;
		}

		// States for frames already dropped from the history are ignored. With delta 2 the queue
		// must hold at least three entries, and it is trimmed to exactly three.
		if (m_history.Count >= delta + 1) {
			m_serverState = state;
			m_hasServerState = true;

			// Remove all older frames
			while (m_history.Count > delta + 1) {
				m_history.Dequeue();
			}
		}
	}

	public bool TryPopServerState(out TState localState, out TState serverState) {
		if (m_hasServerState) {
			serverState = m_serverState;
			// Removes the front entry, which the trim in PushServerState left as the frame the
			// server state belongs to.
			localState = m_history.Dequeue().state;
			m_hasServerState = false;
			return true;
		}
		serverState = default;
		localState = default;
		return false;
	}
}
