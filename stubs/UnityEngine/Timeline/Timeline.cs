// Stand-in for UnityEngine.Timeline: timeline assets holding tracks with clips and markers, read and played by PlayableDirector.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps
    {
        None = 0,
        Looping = 1,
        Extrapolation = 2,
        ClipIn = 4,
        SpeedMultiplier = 8,
        Blending = 16,
        All = 31
    }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;

        public TrackClipTypeAttribute(Type clipClass)
        {
            inspectedType = clipClass;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;

        public TrackBindingTypeAttribute(Type type)
        {
            this.type = type;
        }
    }

    public interface IMarker
    {
        double time { get; set; }
        TrackAsset parent { get; }
    }

    public interface INotification
    {
    }

    public abstract class Marker : ScriptableObject, IMarker
    {
        public double time { get; set; }
        public TrackAsset parent { get; internal set; }
    }

    public class SignalAsset : ScriptableObject
    {
    }

    public class SignalEmitter : Marker, INotification
    {
        public SignalAsset asset { get; set; }
    }

    public class TimelineClip
    {
        public Object asset { get; set; }
        public double start { get; set; }
        public double duration { get; set; } = 5d;
        public double end => start + duration;
        public string displayName { get; set; }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        internal readonly List<TimelineClip> clips = new List<TimelineClip>();
        internal readonly List<IMarker> markers = new List<IMarker>();

        public bool muted { get; set; }
        public TimelineAsset timelineAsset { get; internal set; }

        public IEnumerable<TimelineClip> GetClips() => clips.ToArray();
        public IEnumerable<IMarker> GetMarkers() => markers.ToArray();

        public override double duration => clips.Select(c => c.end).Concat(markers.Select(m => m.time)).DefaultIfEmpty(0d).Max();

        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                yield return new PlayableBinding { streamName = name, sourceObject = this };
            }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Create(graph);

        // A clip holding a new asset of the given kind, placed after the track's last clip.
        public TimelineClip CreateClip<T>() where T : ScriptableObject, IPlayableAsset
        {
            var asset = CreateInstance<T>();
            var clip = new TimelineClip { asset = asset, start = clips.Select(c => c.end).DefaultIfEmpty(0d).Max(), displayName = typeof(T).Name };
            var d = asset.duration;
            if (d > 0d && d < double.MaxValue) clip.duration = d;
            clips.Add(clip);
            return clip;
        }

        public T CreateMarker<T>(double time) where T : ScriptableObject, IMarker
        {
            var m = CreateInstance<T>();
            m.time = time;
            if (m is Marker marker) marker.parent = this;
            markers.Add(m);
            return m;
        }
    }

    public class PlayableTrack : TrackAsset
    {
    }

    public class ControlTrack : TrackAsset
    {
    }

    public class SignalTrack : TrackAsset
    {
    }

    public class MarkerTrack : TrackAsset
    {
    }

    // Makes its source object active while the clip plays.
    public class ControlPlayableAsset : PlayableAsset, ITimelineClipAsset
    {
        public ExposedReference<GameObject> sourceGameObject;

        public ClipCaps clipCaps => ClipCaps.ClipIn | ClipCaps.SpeedMultiplier;

        /// <summary>
        /// Drives only the activation of the source object, whereas the Timeline package's control
        /// clips can also drive particle systems, nested directors and prefab instances.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<ActivationControlPlayable>.Create(graph);
            playable.GetBehaviour().gameObject = sourceGameObject.Resolve(owner != null ? owner.GetComponent<PlayableDirector>() : null);
            return playable;
        }
    }

    public class ActivationControlPlayable : PlayableBehaviour
    {
        public GameObject gameObject;

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            if (gameObject != null) gameObject.SetActive(true);
        }

        /// <summary>
        /// Always deactivates the object when the clip pauses, whereas Timeline's control clip lets
        /// its post-playback setting keep, deactivate or revert the object's state.
        /// </summary>
        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (gameObject != null) gameObject.SetActive(false);
        }
    }

    public class TimelineAsset : PlayableAsset
    {
        readonly List<TrackAsset> tracks = new List<TrackAsset>();
        MarkerTrack markerTrack_;

        // The track holding the markers placed on the timeline itself.
        public MarkerTrack markerTrack
        {
            get
            {
                if (markerTrack_ == null)
                {
                    markerTrack_ = CreateInstance<MarkerTrack>();
                    markerTrack_.name = "Markers";
                    markerTrack_.timelineAsset = this;
                }
                return markerTrack_;
            }
        }

        public IEnumerable<TrackAsset> GetOutputTracks() => tracks.ToArray();
        public TrackAsset GetOutputTrack(int index) => tracks[index];

        public override double duration
            => tracks.Select(t => t.duration).Concat(new[] { markerTrack_?.duration ?? 0d }).Max();

        public override IEnumerable<PlayableBinding> outputs => tracks.SelectMany(t => t.outputs).ToArray();

        public T CreateTrack<T>(string name) where T : TrackAsset, new()
        {
            var t = CreateInstance<T>();
            t.name = name ?? typeof(T).Name;
            t.timelineAsset = this;
            tracks.Add(t);
            return t;
        }

        // The timeline's playable has the playables of its tracks' clips as inputs.
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            // Clip playables hang straight off this root, with no mixer playable per track as the
            // Timeline package builds.
            var root = Playable.Create(graph);
            foreach (var track in tracks.Where(t => !t.muted))
            {
                foreach (var clip in track.clips)
                {
                    if (!(clip.asset is IPlayableAsset asset)) continue;
                    var p = asset.CreatePlayable(graph, owner);
                    if (!p.IsValid()) continue;
                    p.SetDuration(clip.duration);
                    p.node.clip = clip;
                    p.node.track = track;
                    root.node.inputs.Add(p.node);
                }
            }
            return root;
        }
    }

    // Plays the clips under a timeline's playable at a time: a clip's behaviour plays as the time enters the clip,
    // is prepared and processed while the time is in it, and pauses as the time leaves it.
    internal static class TimelineClips
    {
        internal static void Evaluate(Playable root, double time, double duration, float dt, PlayState state, Func<TrackAsset, Object> binding)
        {
            if (!root.IsValid()) return;
            foreach (var n in root.node.inputs.ToArray())
            {
                if (n.clip == null || n.destroyed) continue;
                var p = new Playable(n);
                var inside = time >= n.clip.start && (time < n.clip.end || (time <= n.clip.end && time >= duration));
                var info = new FrameData { deltaTime = dt, weight = 1f, effectivePlayState = state };
                if (inside)
                {
                    if (!n.playing)
                    {
                        n.playing = true;
                        n.behaviour?.OnBehaviourPlay(p, info);
                    }
                    n.time = time - n.clip.start;
                    n.behaviour?.PrepareFrame(p, info);
                    n.behaviour?.ProcessFrame(p, info, binding?.Invoke(n.track));
                }
                else if (n.playing)
                {
                    n.playing = false;
                    info.effectivePlayState = PlayState.Paused;
                    n.behaviour?.OnBehaviourPause(p, info);
                }
            }
        }

        internal static void PauseAll(Playable root, float dt)
        {
            if (!root.IsValid()) return;
            foreach (var n in root.node.inputs.ToArray())
            {
                if (!n.playing) continue;
                n.playing = false;
                n.behaviour?.OnBehaviourPause(new Playable(n), new FrameData { deltaTime = dt, weight = 1f, effectivePlayState = PlayState.Paused });
            }
        }
    }
}
