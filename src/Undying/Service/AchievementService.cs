using System;

namespace Undying.Service
{
    /// <summary>
    /// Achievements: the achievement system assigns TriggerAchievementImpl; the platform layer
    /// assigns the platform hooks that report unlocked achievements and achievement stats to the
    /// platform. Without a platform layer those reports are dropped.
    /// </summary>
    public static class AchievementService
    {
        public static Action<string> TriggerAchievementImpl;
        public static Action<string> AchievementSuccessToPlatformImpl;
        public static Action<string, int> UpdateRecordImpl;
        public static Action DataClearImpl;
        public static Action AllClearImpl;

        public static void TriggerAchievement(string id)
        {
            TriggerAchievementImpl?.Invoke(id);
        }

        /// <summary>
        /// Reports an unlocked achievement to the platform.
        /// </summary>
        public static void AchievementSuccess_ToPlatform(string id)
        {
            AchievementSuccessToPlatformImpl?.Invoke(id);
        }

        /// <summary>
        /// Reports the count of an achievement stat to the platform.
        /// </summary>
        public static void UpdateRecord(string dataId, int count)
        {
            UpdateRecordImpl?.Invoke(dataId, count);
        }

        /// <summary>
        /// Clears the achievement stats on the platform.
        /// </summary>
        public static void Platform_Achievement_DataClear()
        {
            DataClearImpl?.Invoke();
        }

        /// <summary>
        /// Clears the achievements and their stats on the platform.
        /// </summary>
        public static void Platform_Achievement_AllClear()
        {
            AllClearImpl?.Invoke();
        }
    }
}
