using System;

namespace Undying
{
    /// <summary>
    /// The home's electricity; the electricity system assigns the *Impl delegates.
    /// </summary>
    public static class ElectricityService
    {
        public static Func<bool> GetInfinitePowerImpl;
        public static Func<float> GetRemainPowerImpl;

        /// <summary>
        /// True when the home has power without using fuel.
        /// </summary>
        public static bool InfinitePower => GetInfinitePowerImpl != null && GetInfinitePowerImpl();

        public static float RemainPower => GetRemainPowerImpl != null ? GetRemainPowerImpl() : 0f;
    }
}
