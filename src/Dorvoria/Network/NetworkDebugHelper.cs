/*
 * Draws an IMGUI selector over server connections, only while the server is active, and returns
 * the connection at the caller's index. The index is passed by ref so it persists between calls.
 * Previous and Next change it only after the selection is made, so the new choice shows on the
 * next draw.
 */
using UnityEngine;
using UnityEngine.Networking;

public static class NetworkDebugHelper
{
    #region Public Methods

    public static NetworkConnection ConnectionSelectUI(ref int connectionId)
    {
        NetworkConnection selectedConnection = null;
        if (NetworkServer.active)
        {
            if (NetworkServer.connections.Count > 0)
            {
                // Passed through MathUtil.Wrap against the last valid index before it is used, so
                // a value left out of range by the buttons is adjusted here.
                connectionId = MathUtil.Wrap(connectionId, NetworkServer.connections.Count - 1);
                selectedConnection = NetworkServer.connections[connectionId];
            }
            // Shown one-based; with no connections the selection stays null and only this count
            // line appears.
            string connectionText = $"Clients: {connectionId + 1} / {NetworkServer.connections.Count}";
            if (selectedConnection != null)
            {
                var clientInfo = "unknown";
                if (selectedConnection.isLocal)
                {
                    clientInfo = "local";
                }
                else if (selectedConnection.hostId != null)
                {
                    // Only the address is shown; the port and network outputs are not used.
                    selectedConnection.hostId.GetConnectionInfo(selectedConnection.connectionId, out string address, out var port, out var network);
                    var playerName = selectedConnection.TryGetPlayer(out var player) ? player.name : "-no player-";
                    clientInfo = $"{address ?? "-"}, {playerName}";
                }
                connectionText += "\r\n" + clientInfo;
            }
            GUILayout.Label(connectionText ?? "");

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Previous"))
            {
                connectionId--;
            }
            if (GUILayout.Button("Next"))
            {
                connectionId++;
            }
            GUILayout.EndHorizontal();
        }

        return selectedConnection;
    }

    #endregion Public Methods
}
