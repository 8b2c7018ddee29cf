// Stand-in for the engine's animation: an Animator keeping its parameters, layers and current states, timed by the engine's frames.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        sealed class LayerState
        {
            public int shortHash, fullHash;
            public float startClock, length = 1f;
            public float weight;
        }

        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly List<LayerState> layers = new List<LayerState>();
        float clock, lastTime = -1f;

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }
        public bool logWarnings { get; set; } = true;
        public AnimatorCullingMode cullingMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        /// <summary>
        /// Counts the layers touched so far through Layer, and at least one, not the controller's
        /// layers as in Unity.
        /// </summary>
        public int layerCount => Math.Max(1, layers.Count);

        // Unity's name hash: the CRC-32 of the name.
        public static int StringToHash(string name)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        float Clock
        {
            get
            {
                if (lastTime < 0f) lastTime = Time.time;
                if (isActiveAndEnabled) clock += (Time.time - lastTime) * speed;
                lastTime = Time.time;
                return clock;
            }
        }

        LayerState Layer(int layer)
        {
            if (layer < 0) layer = 0;
            while (layers.Count <= layer) layers.Add(new LayerState { weight = layers.Count == 0 ? 1f : 0f });
            return layers[layer];
        }

        /// <summary>
        /// Only moves the clock on by deltaTime times speed; no state machine runs and no
        /// transition is taken, unlike Unity's Animator.Update.
        /// </summary>
        public void Update(float deltaTime)
        {
            var c = Clock;
            clock = c + deltaTime * speed;
        }

        public void Rebind()
        {
            parameters.Clear();
            layers.Clear();
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
            => Enter(StringToHash(stateName), StringToHash("Base Layer." + stateName), Length(stateName), layer, normalizedTime);

        /// <summary>
        /// A hash gets a length of one second and its full path hash is the same value, so IsName
        /// with a full path such as Base Layer.Run fails for states entered this way, where Unity
        /// looks up the real state.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
            => Enter(stateNameHash, stateNameHash, 1f, layer, normalizedTime);

        // Cross-fades end at once here: the new state is entered straight away.
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity,
            float normalizedTransitionTime = 0f)
            => Play(stateName, layer, normalizedTimeOffset);

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity,
            float normalizedTransitionTime = 0f)
            => Play(stateHashName, layer, normalizedTimeOffset);

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f,
            float normalizedTransitionTime = 0f)
            => Play(stateName, layer, fixedTimeOffset / Length(stateName));

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f,
            float normalizedTransitionTime = 0f)
            => Play(stateHashName, layer, fixedTimeOffset);

        float Length(string stateName)
        {
            var clip = runtimeAnimatorController != null ? runtimeAnimatorController.animationClips.FirstOrDefault(c => c != null && c.name == stateName) : null;
            return clip != null && clip.length > 0f ? clip.length : 1f;
        }

        void Enter(int shortHash, int fullHash, float length, int layer, float normalizedTime)
        {
            var s = Layer(layer);
            var now = Clock;
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (s.shortHash == shortHash) return;
                normalizedTime = 0f;
            }
            s.shortHash = shortHash;
            s.fullHash = fullHash;
            s.length = length;
            s.startClock = now - normalizedTime * length;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var s = Layer(layerIndex);
            return new AnimatorStateInfo
            {
                shortNameHash = s.shortHash,
                fullPathHash = s.fullHash,
                length = s.length,
                normalizedTime = (Clock - s.startClock) / s.length,
                speed = speed
            };
        }

        // No transition is ever under way here.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;

        public float GetLayerWeight(int layerIndex) => Layer(layerIndex).weight;
        public void SetLayerWeight(int layerIndex, float weight) => Layer(layerIndex).weight = weight;

        /// <summary>
        /// A parameter never set gives the fallback silently; Unity instead takes parameters from
        /// the controller and warns when one does not exist.
        /// </summary>
        T Get<T>(int id, T fallback) => parameters.TryGetValue(id, out var v) && v is T t ? t : fallback;

        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => parameters[id] = value;
        public bool GetBool(string name) => Get(StringToHash(name), false);
        public bool GetBool(int id) => Get(id, false);
        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => parameters[id] = value;

        // Damped: moves toward the value as the engine's one does over dampTime.
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(StringToHash(name), value, dampTime, deltaTime);

        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            var current = Get(id, 0f);
            var velocity = 0f;
            parameters[id] = dampTime <= 0f ? value : Mathf.SmoothDamp(current, value, ref velocity, dampTime, Mathf.Infinity, deltaTime);
        }

        public float GetFloat(string name) => Get(StringToHash(name), 0f);
        public float GetFloat(int id) => Get(id, 0f);
        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => parameters[id] = value;
        public int GetInteger(string name) => Get(StringToHash(name), 0);
        public int GetInteger(int id) => Get(id, 0);
        /// <summary>
        /// The trigger stays true until set again or cleared by Rebind, since no transition
        /// consumes it as in Unity.
        /// </summary>
        public void SetTrigger(string name) => parameters[StringToHash(name)] = true;
        public void SetTrigger(int id) => parameters[id] = true;
    }

    public partial struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public bool loop { get; internal set; }

        public bool IsName(string name)
        {
            var h = Animator.StringToHash(name);
            return h != 0 && (h == shortNameHash || h == fullPathHash);
        }
    }

    public partial class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = Array.Empty<AnimationClip>();
    }

    // The legacy animation component: plays its named states over time.
    public partial class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        AnimationState playing;

        public AnimationClip clip { get; set; }
        public bool isPlaying => playing != null && playing.Advance();

        public AnimationState this[string name]
        {
            get
            {
                // An unknown name makes a new state here, with length zero unless it matches clip,
                // where Unity's indexer gives null.
                if (!states.TryGetValue(name, out var s))
                {
                    states[name] = s = new AnimationState { name = name };
                    if (clip != null && clip.name == name) s.length = clip.length;
                }
                return s;
            }
        }

        public bool Play() => clip != null && Play(clip.name);

        /// <summary>
        /// Always returns true, even for a name with no clip, where Unity returns false.
        /// </summary>
        public bool Play(string animation)
        {
            playing = this[animation];
            playing.Start();
            return true;
        }

        /// <summary>
        /// No fade here: the state starts at once.
        /// </summary>
        public void CrossFade(string animation, float fadeLength = 0.3f) => Play(animation);

        public void Stop() => playing = null;
    }

    public sealed partial class AnimationState
    {
        float startedAt = float.NaN;
        float time_;

        public string name { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; set; } = 1f;

        public float time
        {
            get
            {
                Advance();
                return time_;
            }
            set
            {
                time_ = value;
                if (!float.IsNaN(startedAt)) startedAt = Time.time;
            }
        }

        internal void Start() => startedAt = Time.time;

        // Moves the time on; false once the state has played to its end.
        internal bool Advance()
        {
            if (float.IsNaN(startedAt)) return false;
            time_ += (Time.time - startedAt) * speed;
            startedAt = Time.time;
            if (time_ < length) return true;
            time_ = 0f;
            startedAt = float.NaN;
            return false;
        }
    }

    public partial class AnimationClip : Object
    {
        public float length { get; set; }
        public AnimationEvent[] events { get; set; } = Array.Empty<AnimationEvent>();

        public void AddEvent(AnimationEvent evt) => events = events.Append(evt).ToArray();
    }

    public partial class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
    }

    public partial class AvatarMask : Object
    {
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate,
        CullUpdateTransforms,
        CullCompletely
    }
}
