using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The player object of a connected (or saved) player: its saved id, name and Steam id.
/// Tracks the local player, the host's player, the players present and all players of the save.
/// </summary>
[DisallowMultipleComponent]
public class Player : NetworkBehaviour, IPersistentBehaviour<DataPlayer>
{
    private static readonly CommandCall<Player, string, ulong> m_cmdSetName =
        new CommandCall<Player, string, ulong>((x, data) => x.OnCmdSetName(data.Item1, data.Item2));

    private static readonly Dictionary<string, Player> m_allPlayers = new Dictionary<string, Player>();
    private static readonly HashSet<ulong> m_banned = new HashSet<ulong>();
    private static GameObject m_local;

    [SerializeField, Tooltip("Id the player is saved under")]
    private string m_id;
    private string m_name = string.Empty;
    private ulong m_steamId;
    private bool m_isHost;

    /// <summary> Raised for a player object created for a new or a loaded player, before its saved data is loaded. </summary>
    public static event Action<Player> Instantiated;

    /// <summary> The player object of this machine's player, null when there is none. </summary>
    public static GameObject Local => m_local;
    public static NetworkIdentity LocalIdentity => m_local != null ? m_local.GetComponent<NetworkIdentity>() : null;

    /// <summary> The player object of the host (the player playing on the server). </summary>
    public static GameObject Host
    {
        get
        {
            foreach (var player in Players)
            {
                if (player.isServer ? player.isLocalPlayer : player.m_isHost)
                    return player.gameObject;
            }
            return null;
        }
    }

    /// <summary> Players present in the game. </summary>
    public static OrderedHashSet<Player>.Reader Players => TrackingHandler<Player>.Instances;

    /// <summary> All players of the game by id, also those who left (saved with the game). </summary>
    public static Dictionary<string, Player> AllPlayers => m_allPlayers;

    public string Id => m_id;
    public string Name => m_name;
    public ulong SteamId => m_steamId;

    /// <summary> Whether the player's Steam account may not join the game. </summary>
    public bool IsBanned
    {
        get => m_banned.Contains(m_steamId);
        set
        {
            if (value)
                m_banned.Add(m_steamId);
            else
                m_banned.Remove(m_steamId);
        }
    }

    public static void RaiseInstantiated(Player player)
    {
        Instantiated?.Invoke(player);
    }

    public static Player GetPlayer(GameObject obj)
    {
        return obj != null ? obj.GetComponentInParent<Player>() : null;
    }

    public void AssignId(string id)
    {
        m_id = id;
        SetDirtyBit(1);
    }

    private void OnEnable()
    {
        TrackingHandler<Player>.AddInstance(this);
    }

    private void OnDisable()
    {
        TrackingHandler<Player>.RemoveInstance(this);
        if (m_local == gameObject)
            m_local = null;
    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();
        m_local = gameObject;
        m_cmdSetName.CallCommand(this, SteamFriends.GetPersonaName(), SteamUser.GetSteamID().m_SteamID);
    }

    private void OnCmdSetName(string name, ulong steamId)
    {
        m_name = name;
        m_steamId = steamId;
        // A player new to the game is saved under "local" (the host's player, as the saves name it) or its Steam id.
        if (string.IsNullOrEmpty(m_id))
        {
            m_id = isLocalPlayer ? "local" : steamId.ToString();
            m_allPlayers[m_id] = this;
        }
        SetDirtyBit(1);
    }

    void IPersistentBehaviourBase<DataPlayer>.Save(DataPlayer data) => data.Id = m_id;

    void IPersistentBehaviour<DataPlayer>.Load(DataPlayer data) => m_id = data.Id;

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WriteString(m_id ?? string.Empty);
        writer.WriteString(m_name);
        writer.WritePackedUInt64(m_steamId);
        writer.WriteBool(isLocalPlayer);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        m_id = reader.ReadString();
        m_name = reader.ReadString();
        m_steamId = reader.ReadPackedUInt64();
        m_isHost = reader.ReadBool();
    }

    public override string ToString() => $"{m_name} ({m_id})";
}
