// Stand-in for DOTween's settings and control extensions (SetEase, SetUpdate, OnComplete, Play, Kill, ...).
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            t.ease = ease;
            t.overshoot = overshoot;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.independentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t.id = id;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t.active) t.playing = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.playing = false;
            return t;
        }

        public static void TogglePause(this Tween t)
        {
            if (t.active) t.playing = !t.playing;
        }

        // Back to the start and playing again (a killed tween stays dead).
        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (!t.active) return;
            if (t.started) t.Goto(includeDelay ? 0f : t.delay);
            t.elapsed = includeDelay ? 0f : t.delay;
            t.complete = false;
            t.playing = true;
        }

        public static bool IsActive(this Tween t) => t != null && t.active;

        public static bool IsComplete(this Tween t) => t.complete;

        // Seconds played, delay excluded; with includeLoops false, within the current loop only.
        public static float Elapsed(this Tween t, bool includeLoops = true)
        {
            var played = System.Math.Max(0f, t.elapsed - t.delay);
            if (t.loops >= 0) played = System.Math.Min(played, t.duration * t.loops);
            if (includeLoops || t.duration <= 0f) return played;
            var inLoop = played % t.duration;
            return inLoop == 0f && played > 0f ? t.duration : inLoop;
        }
    }
}
