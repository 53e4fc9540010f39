/*
 * Lists child network identities that are spawned and observed together with the object that owns
 * this component. Awake marks each listed part for manual spawning and hooks the owner's client
 * spawn and despawn events. The server spawns the parts in OnStartServer. Each time a connection
 * starts or stops seeing the owner, NetworkPartSpawner sends the parts to that connection or
 * removes it from them.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Runs before default-order scripts, so the parts are marked for manual spawning early.
/// </summary>
[DefaultExecutionOrder(-1)]
public class NetworkParts : NetworkBehaviour
{
    public ArrayReader<NetworkIdentity> Parts => m_parts;

    [NotNull, SerializeField]
    NetworkIdentity[] m_parts = EmptyArray<NetworkIdentity>.Value;


    [Button(ButtonFlags.InEditor)]
    void EditorFillParts()
    {
        var parts = new List<NetworkIdentity>();
        GetComponentsInChildren(parts);
        // Loops over a copy so entries can be removed from the list; the owner itself and parts
        // already held by a nested NetworkParts are left out.
        foreach (var part in parts.ToArray())
        {
            if (part == netIdentity)
            {
                parts.Remove(part);
            }
            else if (part.TryGetComponent(out NetworkParts nested))
            {
                foreach (var nestedPart in nested.Parts)
                {
                    parts.Remove(nestedPart);
                }
            }
        }

        m_parts = parts.ToArray();
    }

    void Awake()
    {
        netIdentity.OnClientSpawn += OnClientSpawn;
        netIdentity.OnClientDespawn += OnClientDespawn;

        foreach (var part in m_parts)
        {
            part.manualSpawning = true;
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        NetworkPartSpawner.SpawnParts(this);
    }

    // Spawn handler to manually keep children in sync on client.
    void OnClientSpawn(NetworkIdentity identity, NetworkConnection conn)
    {
        NetworkPartSpawner.SendSpawnMessage(this, conn);
    }

    void OnClientDespawn(NetworkIdentity identity, NetworkConnection conn)
    {
        NetworkPartSpawner.SendDespawnMessage(this, conn);
    }
}
