/*
 * Buffers client inputs by an 8-bit wrapping frame index in a 256-slot array, with a 256-bit mask
 * marking the slots that still hold unused input. Set stores inputs ahead of the current frame.
 * Pop moves forward one frame per call and returns the stored input, or repeats the last one and
 * counts a miss.
 */
using UnityEngine;

public class ServerInputHistory<TInput> where TInput : struct {
	private bool m_hasInput;
	private BitField256 m_flags;
	private byte m_frameIndex;

	private TInput[] m_inputs = new TInput[byte.MaxValue + 1];
	private TInput m_lastInput;

	private int m_bufferSize;
	private int m_missingInputCount;

	public int BufferSize => m_bufferSize;
	public int MissingInputCount => m_missingInputCount;
	public byte CurrentFrameIndex => m_frameIndex;
	public bool HasInput => m_hasInput;

	public void Clear() {
		m_hasInput = false;
		m_bufferSize = 0;
		m_flags = default;
		m_frameIndex = 0;
		m_lastInput = default;
		m_missingInputCount = 0;
	}

	public void Set(byte frameIndex, TInput input) {
		// A backlog of 60 or more is cut down to 3 entries, which skips the oldest frames so the
		// server catches up.
		if (m_bufferSize >= 60) {
			while (m_bufferSize > 3) {
				Pop(out var _, out var _);
			}
		}
		// On the first input the current index is set one frame before it, so its delta is 1 and
		// it is accepted.
		if (!m_hasInput) {
			m_frameIndex = frameIndex;
			m_frameIndex--;
			m_hasInput = true;
			m_lastInput = input;
		}

		// Wraps the difference into 0..255. For current 250 and incoming 2, -248 becomes 8.
		int delta = frameIndex - m_frameIndex;
		if (delta < 0) {
			delta += byte.MaxValue + 1;
		}
		// Only frames 1 to 126 ahead are stored. Past, current, far-ahead and already-buffered
		// frames are ignored.
		if (delta > 0 && delta < byte.MaxValue / 2 && !m_flags.GetBit(frameIndex)) {
			m_inputs[frameIndex] = input;
			m_flags.SetBit(frameIndex);
			m_bufferSize++;
		}
	}

	public void Pop(out byte serverFrameIndex, out TInput input) {
		m_frameIndex++;
		serverFrameIndex = m_frameIndex;
		if (m_flags.GetBit(m_frameIndex)) {
			input = m_inputs[m_frameIndex];
			m_flags.ClearBit(m_frameIndex);
			m_bufferSize--;
			m_lastInput = input;
			m_missingInputCount = 0;
		} else {
			input = m_lastInput;
			m_missingInputCount++;
		}
	}
}
