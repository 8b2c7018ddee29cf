// Stand-in for UnityEngine.Playables.PlayableDirector: plays a timeline on the engine's frames, calling its clips' behaviours, with Play/Pause/Stop and their events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        readonly Dictionary<string, Object> references = new Dictionary<string, Object>();
        PlayableGraph graph;
        Playable root;
        bool hooked;

        public PlayableAsset playableAsset { get; set; }
        public double time { get; set; }
        public PlayState state { get; private set; } = PlayState.Paused;
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public double duration => playableAsset == null ? 0d : playableAsset.duration;
        public PlayableGraph playableGraph => graph;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public void SetGenericBinding(Object key, Object value)
        {
            if (key != null) bindings[key] = value;
        }

        internal Object GetGenericBinding(Object key) => key != null && bindings.TryGetValue(key, out var v) ? v : null;

        public void SetReferenceValue(string id, Object value) => references[id] = value;

        public Object GetReferenceValue(string id, out bool idValid)
        {
            idValid = id != null && references.TryGetValue(id, out _);
            return idValid ? references[id] : null;
        }

        public void Play(PlayableAsset asset)
        {
            if (asset != playableAsset) Teardown();
            playableAsset = asset;
            Play();
        }

        public void Play()
        {
            if (playableAsset == null) return;
            if (!graph.IsValid()) Build();
            state = PlayState.Playing;
            Hook(true);
            played?.Invoke(this);
            Evaluate(0f);
        }

        public void Pause()
        {
            if (state != PlayState.Playing) return;
            state = PlayState.Paused;
            PauseAll(0f);
            paused?.Invoke(this);
        }

        public void Resume()
        {
            if (!graph.IsValid()) return;
            state = PlayState.Playing;
            Hook(true);
        }

        public void Stop()
        {
            var wasBuilt = graph.IsValid();
            state = PlayState.Paused;
            Teardown();
            time = 0d;
            if (wasBuilt) stopped?.Invoke(this);
        }

        // Calls the behaviours for the current time without advancing it.
        public void Evaluate()
        {
            if (!graph.IsValid()) Build();
            Evaluate(0f);
        }

        void Build()
        {
            graph = PlayableGraph.Create(name);
            graph.graph.resolver = this;
            root = playableAsset.CreatePlayable(graph, gameObject);
            if (!root.IsValid()) root = Playable.Create(graph);
            graph.graph.roots.Add(root.node);
            foreach (var n in root.node.inputs) n.behaviour?.OnGraphStart(new Playable(n));
        }

        void Teardown()
        {
            Hook(false);
            if (!graph.IsValid()) return;
            PauseAll(0f);
            foreach (var n in root.node.inputs) n.behaviour?.OnGraphStop(new Playable(n));
            graph.Destroy();
            graph = default;
            root = default;
        }

        void PauseAll(float dt) => TimelineClips.PauseAll(root, dt);

        void Evaluate(float dt) => TimelineClips.Evaluate(root, time, duration, dt, state, GetGenericBinding);

        void Hook(bool on)
        {
            if (on == hooked) return;
            hooked = on;
            if (on) StandIn.Engine.OnFrame += Tick;
            else StandIn.Engine.OnFrame -= Tick;
        }

        // One engine frame: advances the time at the root's speed, evaluates, and wraps or stops at the end.
        void Tick()
        {
            if (this == null)
            {
                Hook(false);
                return;
            }
            if (state != PlayState.Playing || !isActiveAndEnabled || timeUpdateMode == DirectorUpdateMode.Manual) return;
            var speed = graph.IsValid() && graph.GetRootPlayableCount() > 0 ? graph.GetRootPlayable(0).GetSpeed() : 1d;
            var dt = (float)((timeUpdateMode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed);
            time += dt;
            var d = duration;
            if (time >= d)
            {
                switch (extrapolationMode)
                {
                    case DirectorWrapMode.Loop when d > 0d:
                        time %= d;
                        break;
                    case DirectorWrapMode.Hold:
                        time = d;
                        break;
                    default:
                        time = d;
                        Evaluate(dt);
                        Stop();
                        return;
                }
            }
            Evaluate(dt);
        }

        internal override void OnDestroyObject()
        {
            Teardown();
            base.OnDestroyObject();
        }
    }
}
