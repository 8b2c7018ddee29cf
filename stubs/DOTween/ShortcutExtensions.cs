// Stand-in for DOTween's shortcut extensions on transforms: moves, rotations, scales, shakes and punches.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Unlike DOTween, DOShakePosition and DOShakeRotation ignore their randomness argument.
    /// Offsets draws each axis freely between minus and plus strength, scaled down linearly toward
    /// the end when fadeOut is set.
    /// </summary>
    public static class ShortcutExtensions
    {
        /// <summary>
        /// The generator is seeded with a fixed value, so shakes repeat the same offsets from run
        /// to run, unlike DOTween's, which differ each time.
        /// </summary>
        static readonly System.Random random = new System.Random(12345);

        static T On<T>(T tween, Transform target) where T : Tween
        {
            tween.target = target;
            return tween;
        }

        static Vector3 Snap(Vector3 v, bool snapping)
            => snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => target.position, x => target.position = Snap(x, snapping), endValue, duration), target);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => target.position.y, y =>
            {
                var p = target.position;
                p.y = snapping ? Mathf.Round(y) : y;
                target.position = p;
            }, endValue, duration), target);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => target.localPosition, x => target.localPosition = Snap(x, snapping), endValue, duration), target);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => target.localPosition.x, x =>
            {
                var p = target.localPosition;
                p.x = snapping ? Mathf.Round(x) : x;
                target.localPosition = p;
            }, endValue, duration), target);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => target.localPosition.y, y =>
            {
                var p = target.localPosition;
                p.y = snapping ? Mathf.Round(y) : y;
                target.localPosition = p;
            }, endValue, duration), target);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => On(DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration), target);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
            => On(DOTween.To(() => target.localScale.y, y =>
            {
                var s = target.localScale;
                s.y = y;
                target.localScale = s;
            }, endValue, duration), target);

        // Fast takes the shortest way to the end rotation; the other modes turn through the euler angles as given.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, endValue, duration, mode, false);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, endValue, duration, mode, true);

        static Tweener Rotate(Transform target, Vector3 endValue, float duration, RotateMode mode, bool local)
        {
            Quaternion Get() => local ? target.localRotation : target.rotation;

            void Set(Quaternion q)
            {
                if (local) target.localRotation = q;
                else target.rotation = q;
            }

            Quaternion start = default;
            Vector3 startEuler = default;
            return On(new FunctionTweener(duration, () =>
            {
                start = Get();
                startEuler = start.eulerAngles;
            }, t =>
            {
                if (mode == RotateMode.Fast)
                {
                    Set(Quaternion.SlerpUnclamped(start, Quaternion.Euler(endValue), t));
                    return;
                }
                // Here WorldAxisAdd and LocalAxisAdd both add endValue to the starting euler
                // angles and lerp through them. DOTween instead turns by endValue about the world
                // axes or the local axes respectively.
                var to = mode == RotateMode.FastBeyond360 ? endValue : startEuler + endValue;
                Set(Quaternion.Euler(Vector3.LerpUnclamped(startEuler, to, t)));
            }).Apply(DOTween.Register), target);
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            Quaternion start = default;
            return On(new FunctionTweener(duration, () => start = target.rotation,
                t => target.rotation = Quaternion.SlerpUnclamped(start, endValue, t)).Apply(DOTween.Register), target);
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
            => target.DOShakePosition(duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut, randomnessMode);

        // Jumps the local position around its start, vibrato times a second, shrinking to nothing when fadeOut.
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            Vector3 start = default;
            var offsets = Offsets(duration, strength, vibrato, fadeOut, randomnessMode);
            return On(new FunctionTweener(duration, () => start = target.localPosition,
                t => target.localPosition = Snap(start + Sample(offsets, t), snapping)).Apply(DOTween.Register), target);
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10,
            float randomness = 90f, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            Quaternion start = default;
            var offsets = Offsets(duration, new Vector3(strength, strength, strength), vibrato, fadeOut, randomnessMode);
            return On(new FunctionTweener(duration, () => start = target.localRotation,
                t => target.localRotation = start * Quaternion.Euler(Sample(offsets, t))).Apply(DOTween.Register), target);
        }

        // Swings the local rotation by punch and back, vibrato times, dying out towards the end.
        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Quaternion start = default;
            return On(new FunctionTweener(duration, () => start = target.localRotation, t =>
            {
                var swing = Mathf.Sin(t * Mathf.Max(1, vibrato) * Mathf.PI) * (1f - t);
                if (swing < 0f) swing *= Mathf.Clamp01(elasticity);
                target.localRotation = start * Quaternion.Euler(punch * swing);
            }).Apply(DOTween.Register), target);
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        static Vector3[] Offsets(float duration, Vector3 strength, int vibrato, bool fadeOut, ShakeRandomnessMode mode)
        {
            var count = Math.Max(2, (int)(vibrato * duration));
            var points = new Vector3[count + 1];
            for (var i = 0; i < count; i++)
            {
                var fade = fadeOut ? 1f - (float)i / count : 1f;
                var sign = mode == ShakeRandomnessMode.Harmonic ? (i % 2 == 0 ? 1f : -1f) : 1f;
                var dir = new Vector3(Next(), Next(), Next());
                points[i] = i == 0 ? Vector3.zero : new Vector3(dir.x * strength.x, dir.y * strength.y, dir.z * strength.z) * (fade * sign);
            }
            points[count] = Vector3.zero;
            return points;
        }

        static float Next() => (float)(random.NextDouble() * 2 - 1);

        static Vector3 Sample(Vector3[] points, float t)
        {
            var f = Mathf.Clamp01(t) * (points.Length - 1);
            var i = Math.Min((int)f, points.Length - 2);
            return Vector3.LerpUnclamped(points[i], points[i + 1], f - i);
        }

        static T Apply<T>(this T tween, Func<T, T> register) => register(tween);
    }
}
