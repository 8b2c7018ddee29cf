using System;

namespace Undying.Service
{
    /// <summary>
    /// Switching levels behind the loading screen; the loading screen assigns the *Impl delegates.
    /// </summary>
    public static class LoadingScreenService
    {
        public static Action<string, string, float> EnterLoadingLocationTravelImpl;
        public static Action<string, float> EnterLoadingSwitchLevelImpl;

        public static void EnterLoadingSwitchLevel(string levelId, float delay = 0f)
        {
            EnterLoadingSwitchLevelImpl?.Invoke(levelId, delay);
        }
    }
}
