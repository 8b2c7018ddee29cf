using UnityEngine;

namespace Undying.Constants
{
    /// <summary>
    /// The game's shared constants: physics layer masks, default times, and boxed flags for
    /// callers that take values as objects.
    /// </summary>
    public static class GameConstants
    {
        public static readonly int ENEMY_LAYER_MASK = LayerMask.GetMask("Enemy");
        public static readonly int ACTOR_LAYER_MASK = LayerMask.GetMask("Actor");
        /// <summary>
        /// What blocks moving and seeing: the level's geometry and its actors.
        /// </summary>
        public static readonly int OBSTACKE_LAYER_MASK = LayerMask.GetMask("Default", "Actor");
        /// <summary>
        /// The areas a sneaking character hides in.
        /// </summary>
        public static readonly int Layer_SneakHideArea = LayerMask.GetMask("SneakHideArea");

        /// <summary>
        /// Game minutes an upgrade of a work platform takes.
        /// </summary>
        public const int DefaultUpgradePlatformTimeCostMinutes = 60;

        private static readonly object BoxedTrue = true;
        private static readonly object BoxedFalse = false;

        /// <summary>
        /// The flag as an object, without boxing it anew each time.
        /// </summary>
        public static object Wrap(this bool value)
        {
            return value ? BoxedTrue : BoxedFalse;
        }
    }
}
