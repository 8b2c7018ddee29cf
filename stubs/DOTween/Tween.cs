// Stand-in for DOTween (DG.Tweening): tweens and sequences that move their values over StandIn.Engine's frames and call their callbacks.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Tweens made here are kept in one static list: the first Register hooks Step to
    /// StandIn.Engine's frame event and tweens.Clear to its reset event. An engine reset therefore
    /// drops every top-level tween without marking it inactive or calling any callback. A tween
    /// added to a Sequence leaves that list and moves only through its parent's Apply, which calls
    /// its Goto with the sequence's eased time less the item's start.
    /// </summary>
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    public enum RotateMode
    {
        Fast,
        FastBeyond360,
        WorldAxisAdd,
        LocalAxisAdd
    }

    public enum ShakeRandomnessMode
    {
        Full,
        Harmonic
    }

    public abstract class Tween
    {
        public TweenCallback onComplete;

        internal object id;
        internal object target;
        internal TweenCallback onUpdate;

        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal bool independentUpdate;
        internal bool autoKill = true;
        internal bool isSequenced;

        internal bool active = true;
        internal bool playing = true;
        internal bool started;
        internal bool complete;
        internal float elapsed; // time since the tween began, delay included

        // Takes the start values at the moment the tween starts.
        internal virtual void Startup()
        {
        }

        // Puts the target at the given point of one loop: position 0..duration of loop number `loop`.
        internal abstract void Apply(float position, int loop);

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : delay + duration * loops;

        internal float Eased(float position)
            => duration <= 0f ? 1f : EaseFunctions.Evaluate(ease, Mathf.Clamp01(position / duration), overshoot);

        // Moves the whole tween to `time` (delay included) and calls the callbacks met on the way.
        internal void Goto(float time)
        {
            elapsed = time;
            if (time < delay)
            {
                complete = false;
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
            }
            var t = time - delay;
            var finished = loops >= 0 && t >= duration * loops;
            int loop;
            float position;
            if (finished)
            {
                loop = Math.Max(loops - 1, 0);
                position = duration;
            }
            else if (duration <= 0f)
            {
                loop = 0;
                position = 0f;
            }
            else
            {
                loop = (int)(t / duration);
                position = t - loop * duration;
            }
            Apply(position, loop);
            onUpdate?.Invoke();
            if (finished && !complete)
            {
                complete = true;
                onComplete?.Invoke();
                if (autoKill && !isSequenced) Kill();
            }
            else if (!finished)
            {
                complete = false;
            }
        }

        // One frame of a running top-level tween.
        internal void Update(float deltaTime)
        {
            if (!playing || !active) return;
            if (complete) return;
            Goto(elapsed + deltaTime);
            if (complete && active && !autoKill) playing = false;
        }

        internal void DoKill()
        {
            if (!active) return;
            active = false;
            playing = false;
            DOTween.Remove(this);
        }

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete && !this.complete && loops >= 0) Goto(FullDuration);
            DoKill();
        }
    }

    public abstract class Tweener : Tween
    {
    }

    // A tween over a value read by a getter and written by a setter, as DOTween.To and the shortcuts make.
    internal sealed class ValueTweener<T> : TweenerCore<T, T, NoOptions>
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly T end;
        T start;

        public ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override void Startup() => start = getter();

        internal override void Apply(float position, int loop) => setter(lerp(start, end, Eased(position)));
    }

    // A tween whose value at each point is computed by a function of the eased time (shakes, punches).
    internal sealed class FunctionTweener : Tweener
    {
        readonly Action startup;
        readonly Action<float> apply;

        public FunctionTweener(float duration, Action startup, Action<float> apply)
        {
            this.duration = duration;
            this.startup = startup;
            this.apply = apply;
        }

        internal override void Startup() => startup?.Invoke();

        internal override void Apply(float position, int loop) => apply(duration <= 0f ? 1f : Mathf.Clamp01(position / duration));
    }

    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
            public bool called;
        }

        readonly List<Item> items = new List<Item>();
        float lastAppendTime;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        void Add(float time, Tween tween)
        {
            if (tween == null) return;
            DOTween.Remove(tween);
            tween.isSequenced = true;
            tween.playing = true;
            items.Add(new Item { time = time, tween = tween });
            duration = Math.Max(duration, time + tween.FullDuration);
        }

        public Sequence Append(Tween t)
        {
            lastAppendTime = duration;
            Add(duration, t);
            return this;
        }

        public Sequence Join(Tween t)
        {
            Add(lastAppendTime, t);
            return this;
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            Add(atPosition, t);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            lastAppendTime = duration;
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            lastAppendTime = duration;
            items.Add(new Item { time = duration, callback = callback });
            return this;
        }

        internal override void Apply(float position, int loop)
        {
            var t = duration <= 0f ? position : Eased(position) * duration;
            foreach (var item in items.ToArray())
            {
                if (item.tween != null)
                {
                    if (!item.tween.active) continue;
                    if (t >= item.time || item.tween.started) item.tween.Goto(Math.Max(0f, t - item.time));
                }
                else if (t >= item.time && !item.called)
                {
                    item.called = true;
                    item.callback?.Invoke();
                }
                else if (t < item.time)
                {
                    item.called = false;
                }
            }
            if (position >= duration && loop < loops - 1)
            {
                foreach (var item in items) item.called = false;
            }
        }
    }

    // The per-frame driver: every live top-level tween, stepped on the engine stand-in's frames.
    public static partial class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        public static DOTweenComponent instance;

        internal static T Register<T>(T tween) where T : Tween
        {
            if (!hooked)
            {
                hooked = true;
                StandIn.Engine.OnFrame += Step;
                StandIn.Engine.OnReset += tweens.Clear;
            }
            tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween) => tweens.Remove(tween);

        static void Step()
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active) continue;
                // Safe mode: a tween whose target was destroyed dies quietly, one that fails dies with its error logged.
                if (t.target is UnityEngine.Object o && o == null)
                {
                    t.DoKill();
                    continue;
                }
                var dt = t.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                try
                {
                    t.Update(dt);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.DoKill();
                }
            }
        }

        public static TweenerCore<float, float, NoOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Register(new ValueTweener<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));

        public static TweenerCore<Vector3, Vector3, NoOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => Register(new ValueTweener<Vector3>(getter, setter, endValue, duration, Vector3.LerpUnclamped));

        public static TweenerCore<Color, Color, NoOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => Register(new ValueTweener<Color>(getter, setter, endValue, duration, Color.LerpUnclamped));

        // A tween of a value that lives only in the tween: setter gets it from startValue to endValue.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            var v = startValue;
            return To(() => v, x =>
            {
                v = x;
                setter(x);
            }, endValue, duration);
        }

        public static Sequence Sequence() => Register(new Sequence());

        // Kills every tween; with complete true each one first jumps to its end.
        public static int KillAll(bool complete = false)
        {
            var all = tweens.ToArray();
            foreach (var t in all) t.Kill(complete);
            return all.Length;
        }

        /// <summary>
        /// Unlike DOTween, destroy is ignored, so DOTween.instance and its game object stay. Each
        /// tween is only marked inactive and dropped, with no completion callback.
        /// </summary>
        public static void Clear(bool destroy = false)
        {
            foreach (var t in tweens.ToArray())
            {
                t.active = false;
                t.playing = false;
            }
            tweens.Clear();
        }

        // Pauses the playing tweens with the given id or target and plays the paused ones.
        public static int TogglePause(object targetOrId)
        {
            var n = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!Matches(t, targetOrId)) continue;
                t.playing = !t.playing;
                n++;
            }
            return n;
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            var n = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!Matches(t, targetOrId)) continue;
                t.Kill(complete);
                n++;
            }
            return n;
        }

        static bool Matches(Tween t, object targetOrId)
            => targetOrId != null && (Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId));
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public abstract class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
    }

    // The engine object that hosts DOTween in a scene; the tweens themselves run on the engine stand-in's frames.
    public class DOTweenComponent : MonoBehaviour
    {
        void OnDestroy()
        {
            if (DOTween.instance == this) DOTween.instance = null;
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions
    {
    }
}
