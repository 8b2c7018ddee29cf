/*
 * Exposes the slow-motion time scale, read from an assigned hook on every access.
 */
using System;

namespace Undying
{
    public static class SlowMotionService
    {
        public static Func<float> GetSlowMotionTimeScaleImpl;
        public static float SlowMotionTimeScale => GetSlowMotionTimeScaleImpl();
    }
}
