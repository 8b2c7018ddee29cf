// Stand-in for UnityEngine.Playables.PlayableDirector: plays a timeline on the engine's frames, calling its clips' behaviours, with Play/Pause/Stop and their events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        // A clip's playable with the track it sits on.
        sealed class ClipInstance
        {
            public TimelineClip clip;
            public TrackAsset track;
            public Playable playable;
        }

        readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        readonly Dictionary<string, Object> references = new Dictionary<string, Object>();
        readonly List<ClipInstance> instances = new List<ClipInstance>();
        PlayableGraph graph;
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
            var root = playableAsset.CreatePlayable(graph, gameObject);
            if (!root.IsValid()) root = Playable.Create(graph);
            graph.graph.roots.Add(root.node);
            instances.Clear();
            if (playableAsset is TimelineAsset timeline)
            {
                foreach (var track in timeline.GetOutputTracks())
                {
                    if (track.muted) continue;
                    foreach (var clip in track.GetClips())
                    {
                        if (!(clip.asset is IPlayableAsset asset)) continue;
                        var p = asset.CreatePlayable(graph, gameObject);
                        if (p.IsValid()) p.SetDuration(clip.duration);
                        if (p.IsValid()) instances.Add(new ClipInstance { clip = clip, track = track, playable = p });
                    }
                }
            }
            foreach (var i in instances) i.playable.node.behaviour?.OnGraphStart(i.playable);
        }

        void Teardown()
        {
            Hook(false);
            if (!graph.IsValid()) return;
            PauseAll(0f);
            foreach (var i in instances) i.playable.node.behaviour?.OnGraphStop(i.playable);
            instances.Clear();
            graph.Destroy();
            graph = default;
        }

        void PauseAll(float dt)
        {
            foreach (var i in instances)
            {
                var n = i.playable.node;
                if (!n.playing) continue;
                n.playing = false;
                n.behaviour?.OnBehaviourPause(i.playable, new FrameData { deltaTime = dt, weight = 1f, effectivePlayState = PlayState.Paused });
            }
        }

        void Evaluate(float dt)
        {
            foreach (var i in instances.ToArray())
            {
                var n = i.playable.node;
                var inside = time >= i.clip.start && (time < i.clip.end || (time <= i.clip.end && time >= duration));
                var info = new FrameData { deltaTime = dt, weight = 1f, effectivePlayState = state };
                if (inside)
                {
                    if (!n.playing)
                    {
                        n.playing = true;
                        n.behaviour?.OnBehaviourPlay(i.playable, info);
                    }
                    n.time = time - i.clip.start;
                    n.behaviour?.PrepareFrame(i.playable, info);
                    n.behaviour?.ProcessFrame(i.playable, info, GetGenericBinding(i.track));
                }
                else if (n.playing)
                {
                    n.playing = false;
                    info.effectivePlayState = PlayState.Paused;
                    n.behaviour?.OnBehaviourPause(i.playable, info);
                }
            }
        }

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
