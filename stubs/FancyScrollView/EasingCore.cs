// Stand-in for EasingCore (namespace EasingCore): easing curves by name, mapping 0..1 time to 0..1 progress.
using System;

namespace EasingCore
{
    /// <summary>
    /// There are only seven curves here; EasingCore has many more, numbered differently, so a
    /// stored numeric value may name another curve.
    /// </summary>
    public enum Ease
    {
        Linear,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
    }

    public delegate float EasingFunction(float t);

    public static class Easing
    {
        public static EasingFunction Get(Ease type)
        {
            switch (type)
            {
                case Ease.InQuad: return t => t * t;
                case Ease.OutQuad: return t => t * (2f - t);
                case Ease.InOutQuad: return t => t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t => t * t * t;
                case Ease.OutCubic: return t => { float u = t - 1f; return u * u * u + 1f; };
                case Ease.InOutCubic: return t => t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
                case Ease.Linear: return t => t;
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
