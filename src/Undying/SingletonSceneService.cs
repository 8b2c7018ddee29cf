using System;

namespace Undying
{
    /// <summary>
    /// The scene of singletons kept across levels; its loader assigns the *Impl delegates.
    /// </summary>
    public static class SingletonSceneService
    {
        public static Func<bool> CheckSingletonSceneInitializedImpl;
        public static Action UnloadSingletonSceneImpl;

        /// <summary>
        /// Set by the game's anti-piracy check when the copy looks cracked.
        /// </summary>
        public static bool isCracking;

        public static bool CheckSingletonSceneInitialized()
        {
            return CheckSingletonSceneInitializedImpl != null && CheckSingletonSceneInitializedImpl();
        }
    }
}
