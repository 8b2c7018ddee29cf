// Stand-in for DOTween's Ease: the easing curves, computed from their usual formulas.
using System;

namespace DG.Tweening
{
    /// <summary>
    /// Unlike DOTween, the Elastic cases in EaseFunctions ignore the amplitude passed as s and use
    /// a fixed period. The four Flash eases fall to the default case and run linearly instead of
    /// flashing.
    /// </summary>
    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InQuint,
        OutQuint,
        InOutQuint,
        InExpo,
        OutExpo,
        InOutExpo,
        InCirc,
        OutCirc,
        InOutCirc,
        InElastic,
        OutElastic,
        InOutElastic,
        InBack,
        OutBack,
        InOutBack,
        InBounce,
        OutBounce,
        InOutBounce,
        Flash,
        InFlash,
        OutFlash,
        InOutFlash
    }

    internal static class EaseFunctions
    {
        // t in 0..1 to the eased fraction; s is the overshoot of the Back eases.
        public static float Evaluate(Ease ease, float t, float s)
        {
            double x = t;
            const double pi = Math.PI;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return (float)(1 - Math.Cos(x * pi / 2));
                case Ease.OutSine: return (float)Math.Sin(x * pi / 2);
                case Ease.InOutSine: return (float)(-(Math.Cos(pi * x) - 1) / 2);
                case Ease.InQuad: return (float)(x * x);
                case Ease.Unset:
                case Ease.OutQuad: return (float)(1 - (1 - x) * (1 - x));
                case Ease.InOutQuad: return (float)(x < 0.5 ? 2 * x * x : 1 - Math.Pow(-2 * x + 2, 2) / 2);
                case Ease.InCubic: return (float)(x * x * x);
                case Ease.OutCubic: return (float)(1 - Math.Pow(1 - x, 3));
                case Ease.InOutCubic: return (float)(x < 0.5 ? 4 * x * x * x : 1 - Math.Pow(-2 * x + 2, 3) / 2);
                case Ease.InQuart: return (float)Math.Pow(x, 4);
                case Ease.OutQuart: return (float)(1 - Math.Pow(1 - x, 4));
                case Ease.InOutQuart: return (float)(x < 0.5 ? 8 * Math.Pow(x, 4) : 1 - Math.Pow(-2 * x + 2, 4) / 2);
                case Ease.InQuint: return (float)Math.Pow(x, 5);
                case Ease.OutQuint: return (float)(1 - Math.Pow(1 - x, 5));
                case Ease.InOutQuint: return (float)(x < 0.5 ? 16 * Math.Pow(x, 5) : 1 - Math.Pow(-2 * x + 2, 5) / 2);
                case Ease.InExpo: return x <= 0 ? 0f : (float)Math.Pow(2, 10 * x - 10);
                case Ease.OutExpo: return x >= 1 ? 1f : (float)(1 - Math.Pow(2, -10 * x));
                case Ease.InOutExpo:
                    if (x <= 0 || x >= 1) return t;
                    return (float)(x < 0.5 ? Math.Pow(2, 20 * x - 10) / 2 : (2 - Math.Pow(2, -20 * x + 10)) / 2);
                case Ease.InCirc: return (float)(1 - Math.Sqrt(1 - x * x));
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (x - 1) * (x - 1));
                case Ease.InOutCirc:
                    return (float)(x < 0.5 ? (1 - Math.Sqrt(1 - 4 * x * x)) / 2 : (Math.Sqrt(1 - Math.Pow(-2 * x + 2, 2)) + 1) / 2);
                case Ease.InElastic:
                    if (x <= 0 || x >= 1) return t;
                    return (float)(-Math.Pow(2, 10 * x - 10) * Math.Sin((x * 10 - 10.75) * (2 * pi / 3)));
                case Ease.OutElastic:
                    if (x <= 0 || x >= 1) return t;
                    return (float)(Math.Pow(2, -10 * x) * Math.Sin((x * 10 - 0.75) * (2 * pi / 3)) + 1);
                case Ease.InOutElastic:
                    if (x <= 0 || x >= 1) return t;
                    return (float)(x < 0.5
                        ? -(Math.Pow(2, 20 * x - 10) * Math.Sin((20 * x - 11.125) * (2 * pi / 4.5))) / 2
                        : Math.Pow(2, -20 * x + 10) * Math.Sin((20 * x - 11.125) * (2 * pi / 4.5)) / 2 + 1);
                case Ease.InBack: return (float)((s + 1) * x * x * x - s * x * x);
                case Ease.OutBack: return (float)(1 + (s + 1) * Math.Pow(x - 1, 3) + s * Math.Pow(x - 1, 2));
                case Ease.InOutBack:
                {
                    var c = s * 1.525;
                    return (float)(x < 0.5
                        ? Math.Pow(2 * x, 2) * ((c + 1) * 2 * x - c) / 2
                        : (Math.Pow(2 * x - 2, 2) * ((c + 1) * (x * 2 - 2) + c) + 2) / 2);
                }
                case Ease.InBounce: return 1f - Bounce(1 - x);
                case Ease.OutBounce: return Bounce(x);
                case Ease.InOutBounce: return (float)(x < 0.5 ? (1 - Bounce(1 - 2 * x)) / 2 : (1 + Bounce(2 * x - 1)) / 2);
                default: return t;
            }
        }

        static float Bounce(double x)
        {
            const double n = 7.5625, d = 2.75;
            if (x < 1 / d) return (float)(n * x * x);
            if (x < 2 / d) return (float)(n * (x -= 1.5 / d) * x + 0.75);
            if (x < 2.5 / d) return (float)(n * (x -= 2.25 / d) * x + 0.9375);
            return (float)(n * (x -= 2.625 / d) * x + 0.984375);
        }
    }
}
