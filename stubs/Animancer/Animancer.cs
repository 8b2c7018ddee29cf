// Stand-in for Animancer (namespace Animancer): a component with layers of animation states that advance, fade and raise end events as frames pass; no pose is computed.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Animancer
{
    public enum FadeMode
    {
        FixedSpeed,
        FixedDuration,
        FromStart,
    }

    /// <summary>Something that can be played: it names the state it uses and sets it up.</summary>
    public interface ITransition
    {
        object Key { get; }
        float FadeDuration { get; }
        FadeMode FadeMode { get; }
        AnimancerState CreateState();
        void Apply(AnimancerState state);
    }

    /// <summary>Events of a state; <see cref="OnEnd"/> is called each frame the state is playing past its end.</summary>
    public class AnimancerEvent
    {
        public class Sequence
        {
            public Action OnEnd;
        }
    }

    /// <summary>
    /// One animation in a layer: its time, speed and weight. While playing, time advances by
    /// deltaTime times speed and the weight moves toward its target at the fade speed; a state
    /// faded out to weight 0 stops.
    /// </summary>
    public abstract class AnimancerState
    {
        private float time;
        private AnimancerEvent.Sequence events;
        private Playable playable;

        public object Key { get; internal set; }
        public AnimancerLayer Layer { get; internal set; }
        public bool IsPlaying { get; set; }
        public float Speed { get; set; } = 1f;
        public float Weight { get; set; }
        public float TargetWeight { get; private set; }
        public float FadeSpeed { get; private set; }
        public abstract float Length { get; }

        public float Time
        {
            get => time;
            set => time = value;
        }

        public float NormalizedTime
        {
            get => Length > 0f ? time / Length : 0f;
            set => time = value * Length;
        }

        public AnimancerEvent.Sequence Events => events ??= new AnimancerEvent.Sequence();

        public Playable Playable
        {
            get
            {
                if (!playable.IsValid() && Layer != null) playable = CreatePlayable(Layer.Root.Graph, Layer.Root.gameObject);
                return playable;
            }
        }

        protected virtual Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Create(graph);

        // Called after the time moves and when the state stops, with the state's playable as it stands.
        protected virtual void Evaluate(Playable playable, float deltaTime) { }

        /// <summary>Moves the weight to the target over the duration (0 sets it at once).</summary>
        public void StartFade(float targetWeight, float fadeDuration = 0.25f)
        {
            TargetWeight = Mathf.Clamp01(targetWeight);
            if (fadeDuration <= 0f)
            {
                Weight = TargetWeight;
                FadeSpeed = 0f;
                if (Weight == 0f) Stop();
            }
            else
            {
                FadeSpeed = Mathf.Abs(Weight - TargetWeight) / fadeDuration;
            }
        }

        /// <summary>Stops the state and rewinds it, at weight 0.</summary>
        public void Stop()
        {
            IsPlaying = false;
            Weight = 0f;
            TargetWeight = 0f;
            FadeSpeed = 0f;
            time = 0f;
            Evaluate(playable, 0f);
        }

        /// <summary>Playing, at or fading toward a non-zero weight, and not past its end.</summary>
        public bool IsPlayingAndNotEnding()
        {
            if (!IsPlaying || Mathf.Max(Weight, TargetWeight) <= 0f) return false;
            return Speed >= 0f ? NormalizedTime < 1f : NormalizedTime > 0f;
        }

        /// <summary>Removes the state from its component and destroys its playable.</summary>
        public void Destroy()
        {
            Stop();
            Layer?.Remove(this);
            Layer = null;
            if (playable.IsValid()) playable.Destroy();
        }

        internal void Play(float fadeDuration, FadeMode mode)
        {
            if (mode == FadeMode.FromStart) time = 0f;
            IsPlaying = true;
            StartFade(1f, fadeDuration);
        }

        internal void Update(float deltaTime)
        {
            if (!IsPlaying) return;
            time += deltaTime * Speed;
            if (FadeSpeed > 0f)
            {
                Weight = Mathf.MoveTowards(Weight, TargetWeight, FadeSpeed * deltaTime);
                if (Weight == TargetWeight)
                {
                    FadeSpeed = 0f;
                    if (Weight == 0f)
                    {
                        Stop();
                        return;
                    }
                }
            }
            Evaluate(playable, deltaTime);
            bool ended = Speed >= 0f ? NormalizedTime >= 1f : NormalizedTime <= 0f;
            if (ended) events?.OnEnd?.Invoke();
        }
    }

    /// <summary>A state playing an animation clip.</summary>
    public class ClipState : AnimancerState
    {
        public AnimationClip Clip { get; }
        public ClipState(AnimationClip clip) { Clip = clip; }
        public override float Length => Clip != null ? Clip.length : 0f;
    }

    /// <summary>A state playing a playable asset (a timeline or similar).</summary>
    public class PlayableAssetState : AnimancerState
    {
        public PlayableAsset Asset { get; }
        public PlayableAssetState(PlayableAsset asset) { Asset = asset; }
        public override float Length => Asset != null ? (float)Asset.duration : 0f;

        protected override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
            => Asset != null ? Asset.CreatePlayable(graph, owner) : base.CreatePlayable(graph, owner);

        // A timeline's clips play as the state's time passes through them, and pause when it stops.
        protected override void Evaluate(Playable playable, float deltaTime)
        {
            if (IsPlaying) TimelineClips.Evaluate(playable, Time, Length, deltaTime, PlayState.Playing, null);
            else TimelineClips.PauseAll(playable, deltaTime);
        }
    }

    [Serializable]
    public abstract class AnimancerTransition : ITransition
    {
        [SerializeField] private float _FadeDuration = 0.25f;
        [SerializeField] private float _Speed = 1f;

        public virtual object Key => this;
        public float FadeDuration { get => _FadeDuration; set => _FadeDuration = value; }
        public float Speed { get => _Speed; set => _Speed = value; }
        public virtual FadeMode FadeMode => FadeMode.FixedSpeed;

        public abstract AnimancerState CreateState();

        public virtual void Apply(AnimancerState state)
        {
            if (!float.IsNaN(_Speed)) state.Speed = _Speed;
        }
    }

    [Serializable]
    public class ClipTransition : AnimancerTransition
    {
        [SerializeField] private AnimationClip _Clip;

        public AnimationClip Clip { get => _Clip; set => _Clip = value; }
        public override object Key => _Clip != null ? _Clip : (object)this;
        public override AnimancerState CreateState() => new ClipState(_Clip);
    }

    [Serializable]
    public class PlayableAssetTransition : AnimancerTransition
    {
        [SerializeField] private PlayableAsset _Asset;

        public PlayableAsset Asset { get => _Asset; set => _Asset = value; }
        public override object Key => _Asset != null ? _Asset : (object)this;
        public override AnimancerState CreateState() => new PlayableAssetState(_Asset);
    }

    /// <summary>An asset holding a playable-asset transition.</summary>
    public class PlayableAssetTransitionAsset : ScriptableObject
    {
        public PlayableAssetTransition Transition = new PlayableAssetTransition();
    }

    /// <summary>A layer: its states, of which one at a time is played at full weight.</summary>
    public class AnimancerLayer
    {
        private readonly List<AnimancerState> states = new List<AnimancerState>();

        public AnimancerComponent Root { get; }
        public int Index { get; }
        public AvatarMask Mask { get; private set; }
        public AnimancerState CurrentState { get; private set; }

        internal AnimancerLayer(AnimancerComponent root, int index)
        {
            Root = root;
            Index = index;
        }

        public void SetMask(AvatarMask mask) => Mask = mask;

        public AnimancerState Play(ITransition transition)
        {
            var state = Root.States.GetOrCreate(transition, this);
            Play(state, transition.FadeDuration, transition.FadeMode);
            transition.Apply(state);
            return state;
        }

        /// <summary>Fades this state in and every other state of the layer out.</summary>
        public AnimancerState Play(AnimancerState state, float fadeDuration, FadeMode mode = FadeMode.FixedSpeed)
        {
            if (state.Layer != this)
            {
                state.Layer?.Remove(state);
                Add(state);
            }
            foreach (var other in states)
                if (other != state && other.IsPlaying) other.StartFade(0f, fadeDuration);
            state.Play(fadeDuration, mode);
            CurrentState = state;
            return state;
        }

        internal void Add(AnimancerState state)
        {
            state.Layer = this;
            _ = state.Playable; // made as the state joins the layer, so its clips' playables exist when it is played
            if (!states.Contains(state)) states.Add(state);
        }

        internal void Remove(AnimancerState state)
        {
            states.Remove(state);
            if (CurrentState == state) CurrentState = null;
            Root.States.Forget(state);
        }

        internal void Update(float deltaTime)
        {
            foreach (var state in states.ToArray()) state.Update(deltaTime);
        }
    }

    /// <summary>The layers of a component, made as they are first asked for.</summary>
    public class AnimancerLayerList
    {
        private readonly AnimancerComponent root;
        private readonly List<AnimancerLayer> layers = new List<AnimancerLayer>();

        internal AnimancerLayerList(AnimancerComponent root) { this.root = root; }

        public AnimancerLayer this[int index]
        {
            get
            {
                while (layers.Count <= index) layers.Add(new AnimancerLayer(root, layers.Count));
                return layers[index];
            }
        }

        internal void Update(float deltaTime)
        {
            foreach (var layer in layers.ToArray()) layer.Update(deltaTime);
        }
    }

    /// <summary>The states of a component by key, so a transition played again reuses its state.</summary>
    public class AnimancerStateDictionary
    {
        private readonly AnimancerComponent root;
        private readonly Dictionary<object, AnimancerState> states = new Dictionary<object, AnimancerState>();

        internal AnimancerStateDictionary(AnimancerComponent root) { this.root = root; }

        public AnimancerState GetOrCreate(ITransition transition) => GetOrCreate(transition, root.Layers[0]);

        internal AnimancerState GetOrCreate(ITransition transition, AnimancerLayer layer)
        {
            object key = transition.Key ?? transition;
            if (states.TryGetValue(key, out var state) && state.Layer != null) return state;
            state = transition.CreateState();
            state.Key = key;
            states[key] = state;
            layer.Add(state);
            return state;
        }

        internal void Forget(AnimancerState state)
        {
            if (state.Key != null && states.TryGetValue(state.Key, out var s) && s == state) states.Remove(state.Key);
        }
    }

    /// <summary>Plays animation states on layers and advances them every frame.</summary>
    public class AnimancerComponent : MonoBehaviour
    {
        private AnimancerLayerList layers;
        private AnimancerStateDictionary states;
        private PlayableGraph graph;

        public AnimancerLayerList Layers => layers ??= new AnimancerLayerList(this);
        public AnimancerStateDictionary States => states ??= new AnimancerStateDictionary(this);

        public PlayableGraph Graph
        {
            get
            {
                if (!graph.IsValid()) graph = PlayableGraph.Create(name);
                return graph;
            }
        }

        public AnimancerState Play(ITransition transition) => Layers[0].Play(transition);

        public AnimancerState Play(AnimancerState state, float fadeDuration, FadeMode mode = FadeMode.FixedSpeed)
            => (state.Layer ?? Layers[0]).Play(state, fadeDuration, mode);

        private void Update() => layers?.Update(UnityEngine.Time.deltaTime);

        private void OnDestroy()
        {
            if (graph.IsValid()) graph.Destroy();
        }
    }
}
