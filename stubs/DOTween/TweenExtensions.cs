// Stand-in for DOTween's settings and control extensions (SetEase, SetUpdate, OnComplete, Play, Kill, ...).
namespace DG.Tweening
{
    /// <summary>
    /// These setters write to any tween, even a killed one, and throw on null; DOTween's setters
    /// leave a null or inactive tween unchanged.
    /// </summary>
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

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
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

        public static bool IsActive(this Tween t) => t != null && t.active;

        public static bool IsComplete(this Tween t) => t.complete;

        // Waits in a coroutine until the tween completes or is killed.
        public static UnityEngine.CustomYieldInstruction WaitForCompletion(this Tween t) => new UnityEngine.WaitWhile(() => t.active && !t.complete);
    }
}
