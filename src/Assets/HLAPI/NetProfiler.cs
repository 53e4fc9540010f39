/*
 * Shows a developer panel that sorts every networked object into fixed categories and counts them,
 * along with how many profiled messages of type 8 each category received. Each GUI pass prunes
 * destroyed objects, classifies identities not seen before from the server or client object table,
 * then replays the profiler's per-frame message queue into counters. When a connection is
 * selected, a second count shows how many objects in each category have that connection as an
 * observer. Hovering a row during Repaint picks a category whose objects are then listed by name
 * with per-object message counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;


public static class NetworkObjectsDebug {
    private static GUIStyle Monospace {
        get { return DevOutput.Styles.Monospace; }
    }


    /// <summary>
    /// One category: its predicate decides membership and Objects holds the identities assigned to
    /// it. Reading the struct copies it, but the list is a shared reference, so adding through a
    /// copy still reaches the array entry.
    /// </summary>
    private struct ObjClass {
        public string Name;
        public Color Color;
        public Func<NetworkIdentity, bool> Predicate;
        public List<NetworkIdentity> Objects;

        /// <summary>
        /// Reset at the start of every GUI pass and rebuilt from the profiler's message queue.
        /// </summary>
        public int UpdateVarsCount;


        public ObjClass(string name, Func<NetworkIdentity, bool> predicate) :
            this(name, Color.white, predicate) {
        }

        public ObjClass(string name, Color color, Func<NetworkIdentity, bool> predicate) {
            Name = name;
            Color = color;
            Predicate = predicate;
            Objects = new List<NetworkIdentity>(64);
            UpdateVarsCount = 0;
        }
    }

    private struct ClientData {
        public int Count;
    }


    /// <summary>
    /// Order matters: Classify puts an object in the first class whose predicate matches, so the
    /// narrower drillship and tool classes must stay ahead of OtherDrillships and Tools, and the
    /// catch-all Other must stay last.
    /// </summary>
    private static ObjClass[] m_classes = {
        new ObjClass("PlayerDrillships", 
            s => s.TryGetComponentSafe<TrainWagons>(out var wagons) && wagons.Crew.IsPlayerOwned),
        new ObjClass("CogDrillships",
            s => s.TryGetComponentSafe<TrainWagons>(out var wagons) && wagons.Crew.IsAiOwned),
        new ObjClass("OtherDrillships",
            s => s.TryGetComponentSafe<TrainWagons>(out _)),
        new ObjClass("Submarine",
            s => s.TryGetComponentSafe<Submarine>(out _)),
        new ObjClass("CaveCranes",
            s => s.TryGetComponentSafe<CaveCrane>(out _)),
        new ObjClass("CaveLasers",
            s => s.TryGetComponentSafe<CaveDeviceLaser>(out _)),
        new ObjClass("Wagons",
            s => s.TryGetComponentSafe<WagonSync>(out _)),
        new ObjClass("Subparts", Color.red, 
            s => s.TryGetComponentSafe<Subpart>(out _)),
        new ObjClass("Modules", Color.red, 
            s => s.TryGetComponentSafe<GridModule>(out var m) && !m.IsInteriorModule),
        new ObjClass("Devices", Color.red, 
            s => s.TryGetComponentSafe<GridModule>(out var m) && m.IsInteriorModule),
        new ObjClass("Cogs", 
            s => s.TryGetComponentSafe<Agent>(out _) && s.TryGetComponentSafe<AiBrain>(out _)),
        new ObjClass("Players",
            s => s.TryGetComponentSafe<Player>(out _)),
        new ObjClass("TurretGuns", 
            s => s.TryGetComponentSafe<Tool>(out var tool) && tool.User.TryGetComponentSafe<Turret>(out _)),
        new ObjClass("CogWeapons",
            s => s.TryGetComponentSafe<Tool>(out var tool) && tool.User.TryGetComponentSafe<BuiltinTool>(out _)),
        new ObjClass("Tools",
            s => s.TryGetComponentSafe<Tool>(out _)),

        new ObjClass("Island", Color.yellow,
            s => s.TryGetComponentSafe<Island>(out _)),
        new ObjClass("DrillshipSpawners", Color.yellow,
            s => s.TryGetComponentSafe<DrillshipSpawner>(out _)),
        new ObjClass("DrillshipTrash", Color.yellow,
            s => s.TryGetComponentSafe<DrillshipTrashPart>(out _)),
        new ObjClass("Scrappable", Color.yellow,
            s => s.TryGetComponentSafe<ScrappablePart>(out _)),
        new ObjClass("SurfaceDeposits", Color.yellow,
            s => s.TryGetComponentSafe<DepositLocationSurface>(out _)),
        new ObjClass("UndergroundDeposits", Color.yellow,
            s => s.TryGetComponentSafe<DepositLocationUnderground>(out _)),
        new ObjClass("LootContainers", Color.yellow,
            s => s.TryGetComponentSafe<LootRespawn>(out _)),
        new ObjClass("Destructibles", Color.yellow,
            s => s.TryGetComponentSafe<PersistentSceneObject>(out _) && 
                 s.TryGetComponentSafe<Health>(out _)),
        new ObjClass("StandaloneDoors", Color.yellow, 
            s => s.TryGetComponentSafe<DoorUseAnimation>(out _)),

        new ObjClass("Other", _ => true),
    };

    /// <summary>
    /// Indexed in parallel with m_classes. Sizing it from m_classes works because static
    /// initializers run in declaration order and m_classes is declared above.
    /// </summary>
    private static ClientData[] m_clientData = new ClientData[m_classes.Length];
    /// <summary>
    /// Maps each classified identity to its index in m_classes, so an object is classified only
    /// once until it is destroyed.
    /// </summary>
    private static Dictionary<NetworkIdentity, int> m_knownObjects = new Dictionary<NetworkIdentity, int>(256);

    /// <summary>
    /// Per-object counts keyed by network id, filled only for the class whose details are shown.
    /// </summary>
    private static Dictionary<NetworkInstanceId, int> m_updateVarsCount = new Dictionary<NetworkInstanceId, int>(32);
    private static int m_connectionId = 1;

    /// <summary>
    /// Index of the class row under the mouse during the last Repaint, or -1 when there is none.
    /// </summary>
    private static int m_tooltipClass = -1;
    private static StringBuilder m_tmp = new StringBuilder(1024);






    /// <summary>
    /// Unity calls this once at startup to add the panel to the dev output.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void Init() {
        DevOutput.Register("NetObjects", OnGui);
    }

    private static void OnGui(bool hasInput) {
        HandleInput(hasInput);

        // Layout comes before Repaint and m_tooltipClass changes only during Repaint, so both
        // events of a frame see the same value in old and emit matching GUILayout calls for the
        // detail panel.
        int old = m_tooltipClass;
        if (Event.current.type == EventType.Repaint) {
            m_tooltipClass = -1;
        }

        for (int i = 0; i < m_classes.Length; i++) {
            var list = m_classes[i].Objects;
            // Walks backwards so removals don't disturb entries still to be visited; a destroyed
            // Unity object compares equal to null.
            for (int j = list.Count - 1; j >= 0; j--) {
                var s = list[j];
                if (s == null) {
                    list.RemoveAtFast(j);
                    m_knownObjects.Remove(s);
                }
            }
            m_classes[i].UpdateVarsCount = 0;
        }

        // Only identities not yet in m_knownObjects are passed to Classify; since the last class
        // accepts anything, every object gets an index.
        var dic = NetworkServer.active ? NetworkServer.objects : ClientScene.objects;
        foreach (var obj in dic) {
            if (!m_knownObjects.TryGetValue(obj.Value, out int cls)) {
                cls = Classify(obj.Value);
                m_knownObjects.Add(obj.Value, cls);
            }
        }

        m_updateVarsCount.Clear();

        // Messages form one flat sequence, and each profiler frame says how many of them it owns.
        // Consuming them frame by frame, and stopping when the enumerator runs out, keeps the
        // counts from reading past the end.
        var msgQueue = NetProfiler.Messages.GetEnumerator();
        foreach (var frame in NetProfiler.Frames) {
            for (int i = 0; i < frame.MessageCount; i++) {
                if (msgQueue.MoveNext()) {
                    AddMessageData(msgQueue.Current, old);
                }
            }
        }



        GUILayout.BeginHorizontal();
        GUILayout.BeginHorizontal(GUI.skin.box);
        GUILayout.Space(20f);

        GUILayout.BeginVertical();


        // Returns the connection chosen by m_connectionId, or null, in which case the observer
        // counts are skipped and rows show totals only.
        var client = NetworkDebugHelper.ConnectionSelectUI(ref m_connectionId);
        m_clientData.Clear();

        if (client != null) {
            for (int i = 0; i < m_classes.Length; i++) {
                ref var data = ref m_clientData[i];
                foreach (var obj in m_classes[i].Objects) {
                    if (obj.HasObserver(client)) {
                        data.Count++;
                    }
                }
            }
        }



        GUILayout.Space(10f);
        GUILayout.Label("Objects:", Monospace);
        
        for (int i = 0; i < m_classes.Length; i++) {
            var cls = m_classes[i];

            // Example: 12 counted messages give "  12x", right-aligned to six columns; with none,
            // the column is blank.
            string strUp = cls.UpdateVarsCount > 0 ? $"{cls.UpdateVarsCount,4}x" : string.Empty;
            string str;
            if (client != null) {
                str = $"{cls.Name,22}: {m_clientData[i].Count,4} /{cls.Objects.Count,4} {strUp,6}";
            }
            else {
                str = $"{cls.Name,22}: {cls.Objects.Count,5} {strUp,6}";
            }

            // Each row is tinted with its class colour; the colour is set back to white after the
            // loop so later controls are not tinted.
            GUI.contentColor = m_classes[i].Color;
            GUILayout.Label(str.GetTempContent(), Monospace);

            // Hit-testing happens only on Repaint, when GUILayout's last rect holds the row's real
            // position; the first matching row wins.
            if (hasInput && m_tooltipClass == -1 && Event.current.type == EventType.Repaint) {
                if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition)) {
                    m_tooltipClass = i;
                }
            }
        }
        GUI.contentColor = Color.white;

        GUILayout.EndVertical();

        GUILayout.Space(10f);

        GUILayout.EndHorizontal();

        // Detail panel for the hovered class: names sorted and padded to 30 columns, then the
        // message count and an x, or six spaces when the object had no counted messages.
        if (old >= 0) {
            GUILayout.BeginHorizontal(GUI.skin.box);
            var target = m_classes[old];

            m_tmp.Clear();
            foreach (var obj in target.Objects.OrderBy(s => s.name)) {
                m_tmp.Append(obj.name);
                // Math.Max keeps names longer than 30 characters from asking for a negative pad.
                m_tmp.Append(' ', Math.Max(0, 30 - obj.name.Length));
                if (m_updateVarsCount.TryGetValue(obj.netId, out int value)) {
                    m_tmp.Concat(value, 5, fillChar: ' ');
                    m_tmp.Append("x");
                }
                else {
                    m_tmp.Append(' ', 6);
                }
                
                m_tmp.AppendLine();
            }

            GUILayout.BeginVertical();
            GUILayout.Label(target.Name + ":", DevOutput.Styles.MonospaceBig);
            GUILayout.Label(m_tmp.ToString(), Monospace);
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();
        }

        GUILayout.FlexibleSpace();

        GUILayout.EndHorizontal();
    }


    /// <summary>
    /// Counts a message only when its type is 8 and its net id resolves to an identity already
    /// classified. The per-object tally is kept only for detailClass, the class shown in the detail
    /// panel.
    /// </summary>
    private static void AddMessageData(NetProfiler.Msg msg, int detailClass) {
        if (msg.MsgType == 8) {
            var id = new NetworkInstanceId(msg.NetId);
            if (NetworkIdentity.TryFind(id, out var identity) &&
                m_knownObjects.TryGetValue(identity, out int index) && index >= 0) {

                m_classes[index].UpdateVarsCount++;
                if (detailClass == index) {
                    m_updateVarsCount[id] = m_updateVarsCount.GetValueOrDefault(id) + 1;
                }
            }
        }
    }

    /// <summary>
    /// Returns the index of the first class whose predicate matches and adds the object to that
    /// class's list; -1 comes back only if no predicate matches.
    /// </summary>
    private static int Classify(NetworkIdentity obj) {
        for (int i = 0; i < m_classes.Length; i++) {
            var cls = m_classes[i];
            if (cls.Predicate(obj)) {
                cls.Objects.Add(obj);
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// PageDown and PageUp step the selected connection id up and down; no range check is made
    /// here.
    /// </summary>
    private static void HandleInput(bool hasInput) {
        if (hasInput && Event.current != null && Event.current.type == EventType.KeyDown) {
            if (Event.current.keyCode == KeyCode.PageDown) {
                m_connectionId++;
            }
            else if (Event.current.keyCode == KeyCode.PageUp) {
                m_connectionId--;
            }
        }
    }
}
