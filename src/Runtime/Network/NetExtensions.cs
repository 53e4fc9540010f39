using UnityEngine;
using UnityEngine.Networking;

/// <summary>The players behind network connections, and where they are.</summary>
public static class NetExtensions
{
    /// <summary>Whether this process is only a client (it runs no server).</summary>
    public static bool IsClient => NetworkClient.active && !NetworkServer.active;

    /// <summary>The player object of the connection: its first player on the server, the local player on a client.</summary>
    public static bool TryGetPlayer(this NetworkConnection connection, out GameObject player)
    {
        var players = connection == ClientScene.readyConnection && connection.playerControllers.Count == 0 ? ClientScene.localPlayers : connection.playerControllers;
        foreach (var controller in players)
        {
            if (controller.gameObject != null)
            {
                player = controller.gameObject;
                return true;
            }
        }
        player = null;
        return false;
    }

    public static bool TryGetPlayerIdentity(this NetworkConnection connection, out NetworkIdentity identity)
    {
        identity = null;
        return connection.TryGetPlayer(out var player) && player.TryGetComponent(out identity);
    }

    public static string GetPlayerName(this NetworkConnection connection)
    {
        if (connection == null)
            return "<none>";
        return connection.TryGetPlayer(out var player) ? player.name : $"connection {connection.connectionId}";
    }

    /// <summary>Squared distance from the connection's player to the point; the largest value when it has no player.</summary>
    public static float GetDistanceSq(this NetworkConnection connection, Vector3 point) =>
        connection.TryGetPlayer(out var player) ? (player.transform.position - point).sqrMagnitude : float.MaxValue;

    public static bool IsWithinDistance(this NetworkConnection connection, Transform transform, float distance) =>
        connection.GetDistanceSq(transform.position) <= distance * distance;
}
