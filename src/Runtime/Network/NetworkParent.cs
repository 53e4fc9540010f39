/*
 * Holds an ordered list of NetworkChild components and a per-connection visibility band for one
 * networked object. Initialize runs from Awake or OnStartClient and does its work once: it hooks
 * the identity's client spawn and despawn events so observer changes reach every child, and it
 * gives each child this parent and its array index. Bands are stored by connection id, start at
 * the default band, and together with the observer check decide visibility. Children can be looked
 * up by index, by index and type, or by instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkParent : NetworkBehaviour {
    [SerializeField]
    [TooltipAttribute("Default visibility band, higher number means more kinds of objects are visible")]
    private int m_defaultBand = 1000;
    [SerializeField]
    [NotNull]
    private NetworkChild[] m_children = EmptyArray<NetworkChild>.Value;

    private int[] m_bands = EmptyArray<int>.Value;

    /// <summary>
    /// Set on the first Initialize call and never cleared, so it also stops the events from being
    /// subscribed again when both Awake and OnStartClient run.
    /// </summary>
    private System.Action<NetworkIdentity, NetworkConnection> m_onSpawnDespawn;





    [Validate("Children must be unique")]
    protected bool AreChildrenUnique => m_children.HasUniqueElements();

    public int DefaultBand => m_defaultBand;


    public ArrayReader<NetworkChild> Children {
        get => m_children;
    }
    public ArrayReader<int> ClientBands {
        get => m_bands;
    }


    protected override void Reset() {
        base.Reset();

        // Keeps only children whose nearest NetworkParent is this one, so children under a nested
        // parent stay with that parent.
        m_children = GetComponentsInChildren<NetworkChild>().
                       Where(s => s.GetComponentInParent<NetworkParent>() == this).
                       ToArray();
    }

    private void Awake() {
        Initialize();
    }

    private void OnEnable() {
        // Resets every stored band to the default on each enable without changing the array
        // length.
        m_bands.Fill(m_defaultBand);
    }

    public override void OnStartServer() {
        foreach (var child in m_children) {
            child.OnServerSpawn();
        }
    }

    public override void OnStartClient() {
        Initialize();
        base.OnStartClient();

    }



    private void Initialize() {
        if (m_onSpawnDespawn == null) {
            m_onSpawnDespawn = OnClientSpawn;
            netIdentity.OnClientSpawn += m_onSpawnDespawn;
            netIdentity.OnClientDespawn += m_onSpawnDespawn;

            for (int i = 0; i < m_children.Length; i++) {
                m_children[i].OnAwake(this, i);
            }

            // Only on a client that is not also the server, and only for identities whose scene id
            // is empty, are the children told to clear.
            if (NetworkClient.active && !NetworkServer.active) {
                if (netIdentity.sceneId.IsEmpty()) {
                    foreach (var child in m_children) {
                        child.OnClientClear();
                    }
                }
            }
        }
    }

    public int GetBand(NetworkConnection connection) {
        return m_bands.At(connection.connectionId, m_defaultBand);
    }

    public void SetBand(NetworkConnection connection, int band) {
        int id = connection.connectionId;
        if (m_bands.Length <= id) {
            int index = m_bands.Length;
            // Example: length 0 and id 3 gives max(16, max(0, 4)) = 16; length 16 and id 40 gives
            // max(16, max(32, 41)) = 41. Slots from the old length onward get the default band.
            Array.Resize(ref m_bands, Math.Max(16, Math.Max(m_bands.Length * 2, id + 1)));
            m_bands.Fill(m_defaultBand, index);
        }
        m_bands[connection.connectionId] = band;
    }

    public bool IsVisible(NetworkConnection connection, int band) {
        // Both must hold: the connection's band reaches the requested band, and the connection
        // observes this identity.
        return GetBand(connection) >= band && netIdentity.HasObserver(connection);
    }

    [DisplayIf(nameof(NetExtensions.IsClient), false, typeof(NetExtensions))]
    [Display]
    private IDictionary<string, int> DebugBands => NetworkServer.connections.ToDictionary(
        s => s.GetPlayerName(),
        s => s != null ? GetBand(s) : -1
    );


    private void OnClientSpawn(NetworkIdentity identity, NetworkConnection clientConnection) {
        OnClientObserverChanged(clientConnection);
    }


    public void OnClientObserverChanged(NetworkConnection clientConnection) {
        foreach (var child in m_children) {
            child.OnObserverChanged(clientConnection);
        }
    }






    public bool TryGet<T>(int index, out T component) where T : NetworkChild {
        // Fails, with component set to default, if the slot is missing or the child is not a T.
        if (TryGet(index, out var child) && child.TryCast(out component)) {
            return true;
        }
        component = default;
        return false;
    }

    public bool TryGet(int index, out NetworkChild child) {
        if (index < m_children.Length) {
            child = m_children[index];
            return true;
        }

        child = null;
        return false;
    }

    public bool TryGetIndex(NetworkChild child, out int index) {
        index = Array.IndexOf(m_children, child);
        return index >= 0;
    }
}
