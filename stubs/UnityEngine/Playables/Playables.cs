// Stand-in for UnityEngine.Playables: graphs hold their playables (inputs, weights, time, speed, play state) and outputs
// (source, notification receivers). Nothing is evaluated; a pushed notification reaches the output's receivers at once.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { DSPClock = 0, GameTime = 1, UnscaledGameTime = 2, Manual = 3 }

    public enum PlayState { Paused = 0, Playing = 1 }

    public interface INotification { PropertyName id { get; } }

    public interface INotificationReceiver { void OnNotify(Playable origin, INotification notification, object context); }

    public class Notification : INotification
    {
        public Notification(string name) { id = new PropertyName(name); }
        public PropertyName id { get; }
    }

    public interface IPlayableBehaviour { }

    // Its frame callbacks are never called here: nothing is evaluated.
    public abstract class PlayableBehaviour : IPlayableBehaviour
    {
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
    }

    public struct FrameData
    {
        public float deltaTime { get; internal set; }
        public PlayableOutput output { get; internal set; }
    }

    internal sealed class GraphData
    {
        public bool Playing, Destroyed;
        public DirectorUpdateMode UpdateMode = DirectorUpdateMode.GameTime;
        public readonly List<PlayableNode> Playables = new List<PlayableNode>();
        public readonly List<OutputNode> Outputs = new List<OutputNode>();
    }

    internal sealed class PlayableNode
    {
        public GraphData Graph;
        public object Behaviour;
        public readonly List<PlayableNode> Inputs = new List<PlayableNode>();
        public readonly List<float> Weights = new List<float>();
        public double Time, Duration = double.MaxValue;
        public double Speed = 1;
        public PlayState State = PlayState.Playing;
        public bool PropagateSetTime;

        public PlayableNode(GraphData graph, int inputCount)
        {
            Graph = graph;
            SetInputCount(inputCount);
            graph.Playables.Add(this);
        }

        public void SetInputCount(int count)
        {
            while (Inputs.Count < count) { Inputs.Add(null); Weights.Add(0f); }
            if (Inputs.Count > count) { Inputs.RemoveRange(count, Inputs.Count - count); Weights.RemoveRange(count, Weights.Count - count); }
        }

        public void SetTime(double time)
        {
            Time = time;
            if (PropagateSetTime) foreach (var input in Inputs) input?.SetTime(time);
        }
    }

    internal sealed class OutputNode
    {
        public GraphData Graph;
        public string Name;
        public object Target;
        public PlayableNode Source;
        public readonly List<INotificationReceiver> Receivers = new List<INotificationReceiver>();
    }

    public struct PlayableHandle : IEquatable<PlayableHandle>
    {
        internal PlayableNode m_Node;
        internal PlayableHandle(PlayableNode node) { m_Node = node; }

        internal bool IsValid() => m_Node != null && m_Node.Graph.Playables.Contains(m_Node);
        public bool Equals(PlayableHandle other) => m_Node == other.m_Node;
        public override bool Equals(object obj) => obj is PlayableHandle other && Equals(other);
        public override int GetHashCode() => m_Node?.GetHashCode() ?? 0;
    }

    public interface IPlayable { PlayableHandle GetHandle(); }

    public struct Playable : IPlayable
    {
        readonly PlayableHandle m_Handle;
        internal Playable(PlayableHandle handle) { m_Handle = handle; }
        internal Playable(PlayableNode node) { m_Handle = new PlayableHandle(node); }

        public PlayableHandle GetHandle() => m_Handle;
    }

    public struct ScriptPlayable<T> : IPlayable where T : class, IPlayableBehaviour, new()
    {
        readonly PlayableHandle m_Handle;
        internal ScriptPlayable(PlayableHandle handle) { m_Handle = handle; }

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount) => Create(graph, new T(), inputCount);

        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount)
        {
            var node = new PlayableNode(graph.m_Data, inputCount) { Behaviour = template };
            return new ScriptPlayable<T>(new PlayableHandle(node));
        }

        public PlayableHandle GetHandle() => m_Handle;
        public T GetBehaviour() => m_Handle.m_Node?.Behaviour as T;
        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.m_Handle);
    }

    public static class PlayableExtensions
    {
        static PlayableNode Node<U>(U playable) where U : struct, IPlayable => playable.GetHandle().m_Node;

        public static bool IsValid<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().IsValid();
        public static PlayableGraph GetGraph<U>(this U playable) where U : struct, IPlayable => new PlayableGraph(Node(playable).Graph);

        public static double GetTime<U>(this U playable) where U : struct, IPlayable => Node(playable).Time;
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).SetTime(value);
        public static double GetDuration<U>(this U playable) where U : struct, IPlayable => Node(playable).Duration;
        public static void SetDuration<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).Duration = value;
        /// <summary>
        /// Speed, play state and input weights are only stored. Since nothing is evaluated, a
        /// playable's time changes only through SetTime, unlike Unity, where a playing graph
        /// advances it by speed each frame.
        /// </summary>
        public static double GetSpeed<U>(this U playable) where U : struct, IPlayable => Node(playable).Speed;
        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).Speed = value;
        public static void SetPropagateSetTime<U>(this U playable, bool value) where U : struct, IPlayable => Node(playable).PropagateSetTime = value;
        public static void Play<U>(this U playable) where U : struct, IPlayable => Node(playable).State = PlayState.Playing;
        public static void Pause<U>(this U playable) where U : struct, IPlayable => Node(playable).State = PlayState.Paused;

        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable => Node(playable).Inputs.Count;
        public static Playable GetInput<U>(this U playable, int inputPort) where U : struct, IPlayable => new Playable(Node(playable).Inputs[inputPort]);
        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable => Node(playable).Weights[inputIndex];
        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable => Node(playable).Weights[inputIndex] = weight;

        public static void ConnectInput<U, V>(this U playable, int inputIndex, V sourcePlayable, int sourceOutputIndex, float weight = 0f)
            where U : struct, IPlayable where V : struct, IPlayable
        {
            var node = Node(playable);
            if (inputIndex >= node.Inputs.Count) node.SetInputCount(inputIndex + 1);
            node.Inputs[inputIndex] = Node(sourcePlayable);
            node.Weights[inputIndex] = weight;
        }

        public static int AddInput<U, V>(this U playable, V sourcePlayable, int sourceOutputIndex, float weight)
            where U : struct, IPlayable where V : struct, IPlayable
        {
            int index = Node(playable).Inputs.Count;
            playable.ConnectInput(index, sourcePlayable, sourceOutputIndex, weight);
            return index;
        }
    }

    public struct PlayableGraph
    {
        internal GraphData m_Data;
        internal PlayableGraph(GraphData data) { m_Data = data; }

        public static PlayableGraph Create(string name) => new PlayableGraph(new GraphData());

        public bool IsValid() => m_Data != null && !m_Data.Destroyed;
        public bool IsPlaying() => m_Data.Playing;
        /// <summary>
        /// The mode is only stored and changes nothing here, because this stub never updates or
        /// evaluates a graph.
        /// </summary>
        public void SetTimeUpdateMode(DirectorUpdateMode value) => m_Data.UpdateMode = value;
        public void Play() => m_Data.Playing = true;
        public void Stop() => m_Data.Playing = false;

        // Nothing is evaluated here.
        public void Evaluate(float deltaTime = 0f) { }

        public void Destroy()
        {
            Stop();
            m_Data.Playables.Clear();
            m_Data.Outputs.Clear();
            m_Data.Destroyed = true;
        }
    }

    public struct PlayableOutputHandle : IEquatable<PlayableOutputHandle>
    {
        internal OutputNode m_Node;
        internal PlayableOutputHandle(OutputNode node) { m_Node = node; }

        public bool Equals(PlayableOutputHandle other) => m_Node == other.m_Node;
        public override bool Equals(object obj) => obj is PlayableOutputHandle other && Equals(other);
        public override int GetHashCode() => m_Node?.GetHashCode() ?? 0;
        public static bool operator ==(PlayableOutputHandle x, PlayableOutputHandle y) => x.m_Node == y.m_Node;
        public static bool operator !=(PlayableOutputHandle x, PlayableOutputHandle y) => x.m_Node != y.m_Node;
    }

    public interface IPlayableOutput { PlayableOutputHandle GetHandle(); }

    public struct PlayableOutput : IPlayableOutput
    {
        readonly PlayableOutputHandle m_Handle;
        internal PlayableOutput(PlayableOutputHandle handle) { m_Handle = handle; }

        internal static OutputNode Create(PlayableGraph graph, string name, object target)
        {
            var node = new OutputNode { Graph = graph.m_Data, Name = name, Target = target };
            graph.m_Data.Outputs.Add(node);
            return node;
        }

        public PlayableOutputHandle GetHandle() => m_Handle;
    }

    public static class PlayableOutputExtensions
    {
        static OutputNode Node<U>(U output) where U : struct, IPlayableOutput => output.GetHandle().m_Node;

        public static bool IsOutputValid<U>(this U output) where U : struct, IPlayableOutput
        {
            var node = Node(output);
            return node != null && node.Graph.Outputs.Contains(node);
        }

        /// <summary>
        /// port is ignored and the output simply points at the source node, unlike Unity, which
        /// uses port to pick which output port of the source playable feeds this output.
        /// </summary>
        public static void SetSourcePlayable<U, V>(this U output, V value, int port = 0) where U : struct, IPlayableOutput where V : struct, IPlayable =>
            Node(output).Source = value.GetHandle().m_Node;

        public static void AddNotificationReceiver<U>(this U output, INotificationReceiver receiver) where U : struct, IPlayableOutput => Node(output).Receivers.Add(receiver);
        public static void RemoveNotificationReceiver<U>(this U output, INotificationReceiver receiver) where U : struct, IPlayableOutput => Node(output).Receivers.Remove(receiver);

        public static void PushNotification<U>(this U output, Playable origin, INotification notification, object context = null) where U : struct, IPlayableOutput
        {
            foreach (var receiver in Node(output).Receivers.ToArray()) receiver.OnNotify(origin, notification, context);
        }
    }
}
