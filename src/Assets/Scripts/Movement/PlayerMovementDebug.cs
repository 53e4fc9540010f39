/*
 * Registers a "PlayerMovement" developer panel. On load it captures the PlayerMovement objects
 * present at that moment, and each GUI pass lists networking counters for each one in a server,
 * owning-client or remote view. Objects created after loading are listed only after the panel is
 * loaded again.
 */
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

public class PlayerMovementDebug {
    private static PlayerMovement[] m_instances;

    private static GUIStyle Monospace => DevOutput.Styles.Monospace;

    [RuntimeInitializeOnLoadMethod]
    private static void Init() {
        DevOutput.Register("PlayerMovement", OnGui, OnLoad, OnUnload);
    }

    private static void OnLoad() {
        m_instances = Object.FindObjectsByType<PlayerMovement>(FindObjectsSortMode.None);
    }

    private static void OnUnload() {
        m_instances = null;
    }

    private static void OnGui(bool hasInput) {
        // An F12 key event while the panel is drawn blocks the main thread for one second,
        // freezing the game for that time.
        if (Event.current.isKey && Event.current.keyCode == KeyCode.F12) {
            Thread.Sleep(1000);
        }

        GUILayout.BeginHorizontal();
        GUILayout.BeginHorizontal(GUI.skin.box);
        GUILayout.Space(20);

        GUILayout.BeginVertical();
        // m_instances is null until OnLoad runs and again after OnUnload, so drawing depends on
        // the load having happened first.
        foreach (var it in m_instances) {
            DrawDebug(it);
            GUILayout.Space(10);
        }
        GUILayout.EndVertical();

        GUILayout.Space(10);
        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    private static void DrawDebug(PlayerMovement movement) {
        // The server check comes first, so a host shows server counters even for its own player.
        if (NetworkServer.active) {
            GUILayout.Label($"Name: {movement.gameObject.name}\r\nNet id: {movement.netIdentity.netId}\r\nCommand frames: {movement.ServerCommandFrames}\r\nMissing input: {movement.ServerMissingInput}", Monospace);
        } else if (movement.netIdentity.hasAuthority) {
            GUILayout.Label($"Authority:true\r\nName: {movement.gameObject.name}\r\nNet id: {movement.netIdentity.netId}\r\nHistory size: {movement.ClientHistorySize}\r\nMissing input: {movement.ClientMispredictions}\r\nTime scale:{movement.ClientTimeScale}", Monospace);
        } else {
            GUILayout.Label($"Authority:false\r\nName: {movement.gameObject.name}\r\nNet id: {movement.netIdentity.netId}\r\nBuffer size: {movement.InterpolationBufferSize}\r\nMissing data: {movement.InterpolationMissingData}\r\nTime scale:{movement.InterpolationTimeScale}", Monospace);
        }
    }
}
