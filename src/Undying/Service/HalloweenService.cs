using System;

namespace Undying.Service
{
    /// <summary>
    /// The Halloween event; its system assigns the *Impl delegates.
    /// </summary>
    public static class HalloweenService
    {
        public static Func<bool> CheckHalloweenStyleEnableImpl;
        public static Action<bool> SetHalloweenStyleEnableImpl;

        public static bool CheckHalloweenStyleEnable()
        {
            return CheckHalloweenStyleEnableImpl();
        }

        /// <summary>
        /// How many Halloween collectibles the player has picked.
        /// </summary>
        public static uint PickedHalloweenItemCount { get; set; }

        /// <summary>
        /// True once all five Halloween collectibles are picked.
        /// </summary>
        public static bool RewardGeted()
        {
            return PickedHalloweenItemCount >= 5;
        }
    }
}
