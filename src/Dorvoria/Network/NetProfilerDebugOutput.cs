/*
 * Registers a developer panel that summarises network traffic recorded by NetProfiler and draws it
 * with IMGUI. On each new, unpaused frame, UpdateData discards the previous figures and replays
 * the whole profiler history. It walks the frames in order and takes each frame's MessageCount
 * messages from one shared message enumerator, so the two histories must line up. Every message
 * goes to the received or sent tallies for last second, total, per type and per frame. OnGui then
 * shows rates, peaks, a line chart and the ten largest types, and all of this state is static and
 * shared.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class NetProfilerDebugOutput
{
    #region Struct Declarations

    /// <summary>
    /// Any channel other than DefaultReliable is counted as unreliable.
    /// </summary>
    struct MsgInfo
    {
        #region Public Fields

        public short MsgType;
        public int ReliableCount;
        public int UnreliableCount;
        public int ReliableSize;
        public int UnreliableSize;

        #endregion Public Fields

        #region Public Properties

        public int Count => ReliableCount + UnreliableCount;
        public int Size => ReliableSize + UnreliableSize;

        #endregion Public Properties

        #region Public Methods

        public void Add(NetProfiler.Msg msg)
        {
            if (msg.SendChannelId == Channels.DefaultReliable)
            {
                ReliableCount++;
                ReliableSize += msg.Size;
                return;
            }

            UnreliableCount++;
            UnreliableSize += msg.Size;
        }

        /// <summary>
        /// Passing true gives reliable bytes only, but false gives the combined total rather than
        /// unreliable bytes alone. The reliable chart line is therefore a subset drawn over the
        /// total line.
        /// </summary>
        public int GetSize(bool reliable)
        {
            if (reliable)
            {
                return ReliableSize;
            }
            return Size;
        }

        #endregion Public Methods
    }

    #endregion Struct Declarations

    #region Private Fields

    /// <summary>
    /// Vertical scale steps for the chart; the smallest step above the peak frame size is chosen.
    /// </summary>
    static readonly int[] m_graphMaxes = { 128, 512, 1024, 4096, 16384 };

    static Color m_sentColor = Color.yellow;
    static Color m_sentReliableColor = new Color(1, 0.25f, 0.25f);
    static Color m_receivedColor = Color.green;

    static Data m_sent = new Data();
    static Data m_received = new Data();
    static int m_currentFrame;
    static int m_frameCount;
    static int m_lastSecondFrames;
    static float m_timeRange;
    static bool m_isPaused;

    #endregion Private Fields

    #region Class Declarations

    class Data
    {
        #region Public Fields

        /// <summary>
        /// Indexed by message type while filling, then sorted by size, after which the index no
        /// longer matches the type; that is why MsgInfo stores MsgType itself.
        /// </summary>
        public ArrayStore<MsgInfo> ByMsgType = new ArrayStore<MsgInfo>(256);
        /// <summary>
        /// Indexed by a frame's position in the profiler history, oldest first.
        /// </summary>
        public ArrayStore<MsgInfo> ByFrame = new ArrayStore<MsgInfo>(NetProfiler.HistorySize);
        public MsgInfo LastSecond;
        public MsgInfo Total;
        /// <summary>
        /// A copy of the per-frame tally with the largest combined size seen so far.
        /// </summary>
        public MsgInfo MaxFrame;

        #endregion Public Fields

        #region Public Methods

        public void Clear()
        {
            ByMsgType.Clear();
            ByFrame.Clear();

            LastSecond = new MsgInfo();
            Total = new MsgInfo();
            MaxFrame = new MsgInfo();
        }

        #endregion Public Methods
    }

    #endregion Class Declarations

    #region Private Properties

    private static GUIStyle Monospace => DevOutput.Styles.Monospace;

    #endregion Private Properties

    #region Private Methods

    [RuntimeInitializeOnLoadMethod]
    static void Init()
    {
        DevOutput.Register("NetProfiler", OnGui);
    }

    /// <summary>
    /// Setting m_currentFrame to 0 makes the next unpaused OnGui call rebuild the data.
    /// </summary>
    public static void Clear()
    {
        m_currentFrame = 0;
        m_sent = new Data();
        m_received = new Data();
        m_frameCount = 0;
        m_lastSecondFrames = 0;
        m_timeRange = 0;
        m_isPaused = false;
    }

    static void OnGui(bool hasInput)
    {
        if (hasInput && Event.current.type == EventType.KeyDown)
        {
            if (Event.current.keyCode == KeyCode.P || Event.current.keyCode == KeyCode.Space)
            {
                m_isPaused = !m_isPaused;
            }
        }

        // Rebuilds at most once per Unity frame, however often the panel is drawn.
        if (Time.frameCount != m_currentFrame && !m_isPaused)
        {
            m_currentFrame = Time.frameCount;
            UpdateData();
        }

        // The chart uses one pixel per frame, so its width is at least the history size.
        float leftWidth = Math.Max(NetProfiler.HistorySize, m_frameCount);

        GUILayout.BeginHorizontal();
        {
            GUILayout.BeginHorizontal(GUI.skin.box);
            {
                GUILayout.Space(20);
                GUILayout.BeginVertical();
                {
                    GUILayout.BeginHorizontal();
                    {
                        GUILayout.BeginVertical(GUILayout.Width(leftWidth));
                        {
                            GUILayout.Label("                 Last sec     Peak", Monospace);

                            GUI.contentColor = m_sentColor;
                            GUILayout.Label($"Sent:          {m_sent.LastSecond.Size / 1024f,5:0.0} KB/s {m_sent.MaxFrame.Size,6} B", Monospace);

                            GUI.contentColor = m_sentReliableColor;
                            GUILayout.Label($"Sent reliable: {m_sent.LastSecond.ReliableSize / 1024f,5:0.0} KB/s {m_sent.MaxFrame.ReliableSize,6} B", Monospace);

                            GUI.contentColor = m_receivedColor;
                            GUILayout.Label($"Received:      {m_received.LastSecond.Size / 1024f,5:0.0} KB/s {m_received.MaxFrame.Size,6} B", Monospace);

                            GUI.contentColor = Color.white;
                        }
                        GUILayout.EndVertical();

                        GUILayout.BeginVertical();
                        {
                            string help = "";
                            if (m_isPaused)
                            {
                                help += "PAUSED\r\n";
                            }
                            help += "Pause - [Space]\r\n";

                            GUILayout.Label(help, Monospace);
                        }
                        GUILayout.EndVertical();
                    }
                    GUILayout.EndHorizontal();

                    int maxValue = GetGraphMax(Math.Max(m_sent.MaxFrame.Size, m_received.MaxFrame.Size));
                    GUILayout.BeginHorizontal();
                    {
                        using (GUIHelper.BeginClipGroup(GUILayoutUtility.GetRect(leftWidth, 100)))
                        {
                            DrawChart(m_sent, false, 100, maxValue, m_sentColor);
                            DrawChart(m_received, false, 100, maxValue, m_receivedColor);
                            DrawChart(m_sent, true, 100, maxValue, m_sentReliableColor);
                        }

                        GUILayout.BeginVertical(GUILayout.MaxHeight(100));
                        GUILayout.Label($"{maxValue} B");
                        GUILayout.Label($"Frame count: {m_frameCount}\r\nTime range: {m_timeRange:0.0}s\r\nFPS: {m_lastSecondFrames}");
                        GUILayout.FlexibleSpace();
                        GUILayout.Label("0 B");
                        GUILayout.EndVertical();
                    }
                    GUILayout.EndHorizontal();

                    GUILayout.Label("Top sent recently:", Monospace);
                    DrawTopList(m_sent, 10);
                    GUILayout.Space(10);

                    GUILayout.Label("Top received recently:", Monospace);
                    DrawTopList(m_received, 10);
                }
                GUILayout.EndVertical();
                GUILayout.Space(10);
            }
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();
        }
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Returns the first step strictly greater than maxBytes. For example, 600 gives 1024 and
    /// exactly 512 also gives 1024. The loop skips the last step, so any peak of 4096 or more gets
    /// 16384, even when it is larger.
    /// </summary>
    static int GetGraphMax(int maxBytes)
    {
        for (int i = 0; i < m_graphMaxes.Length - 1; i++)
        {
            int graphMax = m_graphMaxes[i];
            if (maxBytes < graphMax)
            {
                return graphMax;
            }
        }
        return m_graphMaxes.Last();
    }

    /// <summary>
    /// X is the frame index and each point is joined to the previous one; frames beyond the
    /// recorded count are not drawn.
    /// </summary>
    static void DrawChart(Data data, bool reliable, float height, float maxValue, Color color)
    {
        Vector2 prev = new Vector2();
        int length = Math.Min(m_frameCount, data.ByFrame.Length);
        for (int i = 0; i < length; i++)
        {
            Vector2 current = GetChartPosition(i, data.ByFrame[i].GetSize(reliable), maxValue, height);
            if (i > 0)
            {
                GUIHelper.DrawLine(prev, current, color);
            }

            prev = current;
        }
    }

    static Vector2 GetChartPosition(float x, float value, float maxValue, float height)
    {
        // GUI y grows downward, so the value is flipped. For example, with height 100, value 256
        // and max 1024, y is 75. Values above max are pinned to the top row.
        float y = height - height * value / maxValue;
        return new Vector2(x, Mathf.Clamp(y, 0, height - 1));
    }

    /// <summary>
    /// Reads the first count entries of the size-sorted list; DrawTopListItem skips entries with no
    /// messages. Received types get one combined row, while sent types get separate reliable and
    /// unreliable rows.
    /// </summary>
    static void DrawTopList(Data data, int count)
    {
        for (int i = 0; i < count; i++)
        {
            MsgInfo msgData = data.ByMsgType[i];
            if (data == m_received)
            {
                DrawTopListItem(msgData.MsgType, msgData.Count, msgData.Size, data.Total.Size, m_receivedColor);
            }
            else
            {
                DrawTopListItem(msgData.MsgType, msgData.ReliableCount, msgData.ReliableSize, data.Total.ReliableSize, m_sentReliableColor);
                DrawTopListItem(msgData.MsgType, msgData.UnreliableCount, msgData.UnreliableSize, data.Total.UnreliableSize, m_sentColor);
            }
        }
        GUI.contentColor = Color.white;
    }

    static void DrawTopListItem(short msgType, int count, int size, int totalSize, Color color)
    {
        if (count > 0)
        {
            GUI.contentColor = color;

            // The percent is taken against the matching total, and the rate spreads the size over
            // the whole history time range. For example, 2048 bytes over 4 seconds shows as 512
            // B/s.
            int percent = Mathf.RoundToInt(size / (float)totalSize * 100);
            int rate = Mathf.RoundToInt(size / m_timeRange);
            int average = Mathf.RoundToInt(size / count);

            GUILayout.Label($"{GetMsgName(msgType),22}: {count,4}x  {rate,5} B/s  {percent,3} % {average,5} B", Monospace);
        }
    }

    /// <summary>
    /// Types above the built-in range are named from NetworkMsgType's table, falling back to the
    /// number in brackets.
    /// </summary>
    static string GetMsgName(short msgType)
    {
        if (msgType > MsgType.Highest)
        {
            return NetworkMsgType.Names.At(msgType) ?? $"[{msgType}]";
        }

        return MsgType.MsgTypeToString(msgType);
    }

    static void UpdateData()
    {
        m_sent.Clear();
        m_received.Clear();

        m_frameCount = 0;
        m_lastSecondFrames = 0;
        // Spans from the oldest recorded frame to the current profiler time.
        m_timeRange = NetProfiler.Time - NetProfiler.Frames.First().Time;

        var messages = NetProfiler.Messages.GetEnumerator();
        foreach (NetProfiler.FrameInfo frame in NetProfiler.Frames)
        {
            // A frame counts toward the last-second figures when it is under one second older than
            // the profiler time.
            bool inWindow = NetProfiler.Time - frame.Time < 1;

            for (int i = 0; i < frame.MessageCount; i++)
            {
                // If the message enumerator runs out early, the rest of that frame's count is
                // skipped.
                if (messages.MoveNext())
                {
                    AddMessage(messages.Current, inWindow, m_frameCount);
                }
            }

            m_frameCount++;
            if (inWindow)
            {
                m_lastSecondFrames++;
            }
        }

        // Sorted by combined size, largest first, so DrawTopList shows the heaviest types.
        Array.Sort(m_sent.ByMsgType.Data, (a, b) => -a.Size.CompareTo(b.Size));
        Array.Sort(m_received.ByMsgType.Data, (a, b) => -a.Size.CompareTo(b.Size));
    }

    static void AddMessage(NetProfiler.Msg msg, bool inWindow, int frameIndex)
    {
        // A send channel of -1 marks a received message.
        if (msg.SendChannelId == -1)
        {
            AddMessage(msg, inWindow, frameIndex, m_received);
        }
        else
        {
            AddMessage(msg, inWindow, frameIndex, m_sent);
        }
    }

    static void AddMessage(NetProfiler.Msg msg, bool inWindow, int frameIndex, Data data)
    {
        if (inWindow)
        {
            data.LastSecond.Add(msg);
        }

        data.Total.Add(msg);

        // Types of 256 or above do not fit the per-type table; they are logged and left out of it
        // but still counted elsewhere.
        if (msg.MsgType < 256)
        {
            ref MsgInfo msgStat = ref data.ByMsgType.GetOrAdd(msg.MsgType);
            msgStat.MsgType = msg.MsgType;
            msgStat.Add(msg);
        }
        else
        {
            Debug.LogError($"MsgType unexpectedly high: {msg.MsgType}");
        }

        ref MsgInfo frameStat = ref data.ByFrame.GetOrAdd(frameIndex);
        frameStat.Add(msg);

        // Compared on combined size while the frame is still filling, so MaxFrame ends up holding
        // the final total of the largest frame.
        if (frameStat.Size > data.MaxFrame.Size)
        {
            data.MaxFrame = frameStat;
        }
    }

    #endregion Private Methods
}
