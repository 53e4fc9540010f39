/*
 * Wraps one network message type bound to a MonoBehaviour type T. The constructor registers a
 * receive handler in the server or client handler table, depending on direction. Sending writes
 * the message type, the target's network identity and then the payload from the serialize delegate
 * into a 128-byte stack buffer. The bytes go out on the configured channel to the server, to one
 * connection, or to ready observers. HandleMsg reads the identity back, finds the object and its T
 * component, and can check who sent it. It passes the message to the deserialize delegate, logging
 * and dropping the message at any failed step.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using static UnityEngine.Networking.LogFilter;

public class MessageProxy<T> where T : MonoBehaviour {
	public delegate void SerializeHandler(T value, NetworkWriter writer);
	public delegate void DeserializeHandler(T value, NetworkMessage msg);

	private short m_msgType;
	private int m_channel;
	private string m_debugName;

	/// <summary>
	/// When true, HandleMsg accepts a message only from the object's authority owner or its client
	/// connection.
	/// </summary>
	public bool ValidateAuthority;
	/// <summary>
	/// Level at which HandleMsg logs a missing target object.
	/// </summary>
	public FilterLevel MissingTargetLogLevel = FilterLevel.Warn;

	private SerializeHandler m_serializeFunc;
	private DeserializeHandler m_deserializeFunc;
	
	public MessageProxy(short msgType, bool clientToServer, SerializeHandler serializeFunc, DeserializeHandler deserializeFunc, int channel = 0, string debugName = null) {
		m_msgType = msgType;
		m_channel = channel;
		m_debugName = debugName ?? $"msg_{msgType}";
		m_serializeFunc = serializeFunc;
		m_deserializeFunc = deserializeFunc;
		// Direction picks the side that handles the message: client-to-server proxies register on
		// the server, all others on the client.
		if (clientToServer) {
			ServerMessageHandlers.Add(msgType, msg => HandleMsg(msg));
		} else {
			ClientMessageHandlers.Add(msgType, msg => HandleMsg(msg));
		}
	}

	public void SendToServer(T behaviour, NetworkIdentity identity) {
		// The buffer lives only during this call. The writer is disposed in finally even if
		// serialization throws.
		Span<byte> buffer = stackalloc byte[128];
		var writer = new NetworkWriter(buffer);
		try {
			writer.StartMessage(m_msgType);
			writer.WriteNetworkIdentity(identity);
			m_serializeFunc(behaviour, writer);
			writer.FinishMessage();
			ClientScene.readyConnection.SendBytes(writer.WrittenData, m_channel);
		} finally {
			writer.Dispose();
		}
	}

	public void SendToObserver(T behaviour, NetworkIdentity identity, NetworkConnection target) {
		// Nothing is sent when the identity has no observers, even though the target connection is
		// passed separately.
		if (identity.observers.Count > 0) {
			Span<byte> buffer = stackalloc byte[128];
			var writer = new NetworkWriter(buffer);
			try {
				writer.StartMessage(m_msgType);
				writer.WriteNetworkIdentity(identity);
				m_serializeFunc(behaviour, writer);
				writer.FinishMessage();
				target.SendBytes(writer.WrittenData, m_channel);
			} finally {
				writer.Dispose();
			}
		}
	}

	public void SendToObservers(T behaviour, NetworkIdentity identity, NetworkConnection ignoreObserver, bool remoteOnly = false) {
		if (identity.observers.Count > 0) {
			Span<byte> buffer = stackalloc byte[128];
			var writer = new NetworkWriter(buffer);
			try {
				writer.StartMessage(m_msgType);
				writer.WriteNetworkIdentity(identity);
				m_serializeFunc(behaviour, writer);
				writer.FinishMessage();

				bool success = true;
				int count = identity.observers.Count;
				for (int i = 0; i < count; i++) {
					var con = identity.observers[i];
					// Skips the ignored connection, connections that are not ready, and local
					// connections when remoteOnly is set. A failed send does not stop sends to the
					// rest.
					if (con != ignoreObserver && con.isReady && (!con.isLocal || !remoteOnly) && !con.SendBytes(writer.WrittenData, m_channel)) {
						success = false;				
					}
				}
				// A single warning covers all failed sends in one broadcast.
				if (!success && LogFilter.logWarn) {
					Debug.LogWarning($"SendBytesToReady failed for {identity?.gameObject}");
				}
			} finally {
				writer.Dispose();
			}
		}
	}

	private void HandleMsg(NetworkMessage msg) {
		// Reads the id that the send methods wrote right after the message type.
		var netId = msg.reader.ReadNetworkId();
		if (netId.IsEmpty) {
			if (LogFilter.logError) {
				Debug.LogError($"MessageProxy {typeof(T).Name} received zero netId");
			}
			return;
		}
		if (!NetworkIdentity.TryFind(netId, out var identity)) {
			// Logs only when the current filter level is at or below MissingTargetLogLevel, which
			// is Warn by default.
			if (LogFilter.currentLogLevel <= (int)MissingTargetLogLevel) {
				Debug.LogWarning($"ReadNetworkIdentity, object not found, netId:{netId}");
			}
			return;
		}
		if (!identity.TryGetComponent<T>(out var behaviour)) {
			if (LogFilter.logError) {
				Debug.LogError($"Component {typeof(T).Name} not found on object netId: {netId}, object: {identity.gameObject.name}", identity.gameObject);
			}
			return;
		}
		// The sender must be either the client authority owner or the object's connection to its
		// client. Any other sender is rejected before deserialization.
		if (ValidateAuthority && identity.clientAuthorityOwner != msg.conn && identity.connectionToClient != msg.conn) {
			if (LogFilter.logError) {
				Debug.LogError($"MessageProxy {typeof(T).Name} validation failed, netId: {netId}, object: {identity.gameObject.name}, sender: {msg.conn}", identity.gameObject);
			}
			return;
		}

		m_deserializeFunc(behaviour, msg);
	}
}
