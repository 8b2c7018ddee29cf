// Stand-in for UnityEngine.Playables: playables and graphs as plain objects, behaviours called as a director evaluates them.
using System;
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing
    }

    public enum DirectorWrapMode
    {
        Hold,
        Loop,
        None
    }

    public enum DirectorUpdateMode
    {
        DSPClock,
        GameTime,
        UnscaledGameTime,
        Manual
    }

    public struct FrameData
    {
        public float deltaTime { get; internal set; }
        public float weight { get; internal set; }
        public PlayState effectivePlayState { get; internal set; }
    }

    public interface IPlayableBehaviour
    {
        void OnGraphStart(Playable playable);
        void OnGraphStop(Playable playable);
        void OnPlayableCreate(Playable playable);
        void OnPlayableDestroy(Playable playable);
        void OnBehaviourPlay(Playable playable, FrameData info);
        void OnBehaviourPause(Playable playable, FrameData info);
        void PrepareFrame(Playable playable, FrameData info);
        void ProcessFrame(Playable playable, FrameData info, object playerData);
    }

    [Serializable]
    public abstract class PlayableBehaviour : IPlayableBehaviour
    {
        public virtual void OnGraphStart(Playable playable)
        {
        }

        public virtual void OnGraphStop(Playable playable)
        {
        }

        public virtual void OnPlayableCreate(Playable playable)
        {
        }

        public virtual void OnPlayableDestroy(Playable playable)
        {
        }

        public virtual void OnBehaviourPlay(Playable playable, FrameData info)
        {
        }

        public virtual void OnBehaviourPause(Playable playable, FrameData info)
        {
        }

        public virtual void PrepareFrame(Playable playable, FrameData info)
        {
        }

        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
        }
    }

    // One node of a graph: its behaviour, speed, time and inputs.
    internal sealed class PlayableNode
    {
        public GraphNode graph;
        public IPlayableBehaviour behaviour;
        public double speed = 1d;
        public double time;
        public double duration = double.MaxValue;
        public bool destroyed;
        public bool playing;
        public TimelineClip clip;
        public TrackAsset track;
        public readonly List<PlayableNode> inputs = new List<PlayableNode>();
    }

    internal sealed class GraphNode
    {
        public readonly List<PlayableNode> nodes = new List<PlayableNode>();
        public readonly List<PlayableNode> roots = new List<PlayableNode>();
        public IExposedPropertyTable resolver;
        public bool destroyed;
    }

    public interface IPlayable
    {
    }

    public struct Playable : IPlayable, IEquatable<Playable>
    {
        internal PlayableNode node;

        internal Playable(PlayableNode node)
        {
            this.node = node;
        }

        public static Playable Null => default;

        public static Playable Create(PlayableGraph graph, int inputCount = 0) => new Playable(graph.AddNode(null, inputCount));

        public bool IsValid() => node != null && !node.destroyed;
        public PlayableGraph GetGraph() => new PlayableGraph(node?.graph);
        public double GetSpeed() => node?.speed ?? 0d;
        public void SetSpeed(double value)
        {
            if (node != null) node.speed = value;
        }

        public double GetTime() => node?.time ?? 0d;
        public void SetTime(double value)
        {
            if (node != null) node.time = value;
        }

        public double GetDuration() => node?.duration ?? 0d;
        public void SetDuration(double value)
        {
            if (node != null) node.duration = value;
        }

        public int GetInputCount() => node?.inputs.Count ?? 0;
        public Playable GetInput(int inputIndex) => new Playable(node.inputs[inputIndex]);

        public void Destroy()
        {
            if (node == null || node.destroyed) return;
            node.destroyed = true;
            node.behaviour?.OnPlayableDestroy(this);
            node.graph?.nodes.Remove(node);
            node.graph?.roots.Remove(node);
        }

        public bool Equals(Playable other) => node == other.node;
        public override bool Equals(object obj) => obj is Playable p && Equals(p);
        public override int GetHashCode() => node?.GetHashCode() ?? 0;
    }

    public struct ScriptPlayable<T> : IPlayable where T : class, IPlayableBehaviour, new()
    {
        internal PlayableNode node;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Create(graph, null, inputCount);

        // A template behaviour is copied, as the engine copies it, so each playable has its own.
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            var behaviour = template == null ? new T() : (T)CloneOf(template);
            var node = graph.AddNode(behaviour, inputCount);
            var p = new ScriptPlayable<T> { node = node };
            behaviour.OnPlayableCreate(p);
            return p;
        }

        static object CloneOf(object o) => typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(o, null);

        public T GetBehaviour() => node?.behaviour as T;
        public static implicit operator Playable(ScriptPlayable<T> p) => new Playable(p.node);
    }

    public struct PlayableGraph
    {
        internal GraphNode graph;

        internal PlayableGraph(GraphNode graph)
        {
            this.graph = graph;
        }

        public static PlayableGraph Create(string name = null) => new PlayableGraph(new GraphNode());

        public bool IsValid() => graph != null && !graph.destroyed;
        public IExposedPropertyTable GetResolver() => graph?.resolver;
        public int GetRootPlayableCount() => graph?.roots.Count ?? 0;
        public Playable GetRootPlayable(int index) => new Playable(graph.roots[index]);

        internal PlayableNode AddNode(IPlayableBehaviour behaviour, int inputCount)
        {
            var node = new PlayableNode { graph = graph, behaviour = behaviour };
            graph?.nodes.Add(node);
            return node;
        }

        public void Destroy()
        {
            if (graph == null) return;
            foreach (var n in graph.nodes.ToArray()) new Playable(n).Destroy();
            graph.destroyed = true;
        }
    }

    public struct PlayableBinding
    {
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
    }

    public interface IPlayableAsset
    {
        double duration { get; }
        IEnumerable<PlayableBinding> outputs { get; }
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    [Serializable]
    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public virtual double duration => 0d;
        public virtual IEnumerable<PlayableBinding> outputs => new PlayableBinding[0];
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public interface IExposedPropertyTable
    {
        Object GetReferenceValue(string id, out bool idValid);
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public string exposedName;
        public Object defaultValue;

        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null && !string.IsNullOrEmpty(exposedName))
            {
                var v = resolver.GetReferenceValue(exposedName, out var valid);
                if (valid) return v as T;
            }
            return defaultValue as T;
        }
    }
}
