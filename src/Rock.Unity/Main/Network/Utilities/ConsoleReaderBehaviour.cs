/*
 * Creates a console reader while enabled and disposes it when disabled. Each frame it executes at
 * most one fetched line.
 */
using UnityEngine;

internal class ConsoleReaderBehaviour : MonoBehaviour {
	private ConsoleReader m_reader;

	private void OnEnable() {
		m_reader = new ConsoleReader();
	}

	private void OnDisable() {
		m_reader.Dispose();
	}

	private void Update() {
		if (m_reader != null && m_reader.FetchLine(out var command)) {
			Console_old.Execute(command);
		}
	}

	private void OnApplicationQuit() {
		Debug.Log("App quit");
	}
}
