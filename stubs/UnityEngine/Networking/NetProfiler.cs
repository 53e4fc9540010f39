// Stand-in for the multiplayer HLAPI's message profiler (UnityEngine.Networking.NetProfiler): records every message
// sent and received, frame by frame, for the last HistorySize frames.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public static class NetProfiler
    {
        public const int HistorySize = 300;

        public struct Msg
        {
            public short MsgType;
            public int Size;
            // The channel it was sent on, -1 for a received message.
            public int SendChannelId;
            // The object of an UpdateVars message.
            public uint NetId;
        }

        public struct FrameInfo
        {
            public float Time;
            public int MessageCount;
        }

        static readonly Queue<FrameInfo> s_Frames = new Queue<FrameInfo>(HistorySize);
        static readonly Queue<Msg> s_Messages = new Queue<Msg>();
        static int s_CurrentCount;

        public static float Time => UnityEngine.Time.unscaledTime;
        // Finished frames, oldest first; their messages are in Messages in the same order.
        public static IEnumerable<FrameInfo> Frames => s_Frames;
        public static IEnumerable<Msg> Messages => s_Messages;

        internal static void Record(short msgType, int size, int channelId, NetworkReader reader)
        {
            uint netId = 0;
            if (msgType == MsgType.UpdateVars)
            {
                uint position = reader.Position;
                netId = reader.ReadPackedUInt32();
                reader.Position = position;
            }
            s_Messages.Enqueue(new Msg { MsgType = msgType, Size = size, SendChannelId = channelId, NetId = netId });
            s_CurrentCount++;
        }

        // Records each message of the bytes about to be sent.
        internal static void Record(ReadOnlySpan<byte> bytes, int channelId)
        {
            var data = bytes.ToArray();
            for (int offset = 0; offset + 4 <= data.Length;)
            {
                int size = data[offset] | (data[offset + 1] << 8);
                short msgType = (short)(data[offset + 2] | (data[offset + 3] << 8));
                Record(msgType, size + 4, channelId, new NetworkReader(data, offset + 4, size));
                offset += size + 4;
            }
        }

        internal static void EndFrame()
        {
            s_Frames.Enqueue(new FrameInfo { Time = Time, MessageCount = s_CurrentCount });
            s_CurrentCount = 0;
            while (s_Frames.Count > HistorySize)
                for (int i = s_Frames.Dequeue().MessageCount; i > 0; i--) s_Messages.Dequeue();
        }
    }
}
