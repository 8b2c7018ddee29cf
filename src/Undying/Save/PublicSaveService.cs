/*
 * Each method forwards to its delegate of the same name. The void methods use null-conditional
 * calls, so they do nothing until their delegate is set. The methods that return a value call
 * their delegate directly and need it set first.
 */
using System;

namespace Undying.Save
{
    /// <summary>
    /// The public save shared by every game (records, unlocks, options); the save system assigns the *Impl delegates.
    /// </summary>
    public static class PublicSaveService
    {
        public static Func<string, int> AddAchievementRecordImpl;
        public static Action<EndlessModeRecord> AddEndlessModeRecordImpl;
        public static Func<bool> CheckEndlessModeUnlockedImpl;
        public static Func<string, bool> CheckHiddenFoodIsRecordedImpl;
        public static Action<int> DeleteEndlessModeRecordImpl;
        public static Func<EndlessModeRecord[]> GetAllEndlessModeRecordsImpl;
        public static Func<string> GetHeadSetIdImpl;
        public static Action<string> RecordHiddenFoodImpl;
        public static Action<EndlessModeRecord, int> ReplaceEndlessModeRecordImpl;
        public static Action SaveImpl;
        public static Action<string> SetHeadSetIdImpl;
        public static Action UnlockEndlessModeImpl;

        /// <summary>
        /// No null check here: an unassigned AddAchievementRecordImpl throws
        /// NullReferenceException, and the returned number is whatever that delegate gives.
        /// </summary>
        public static int AddAchievementRecord(string achievementId)
        {
            return AddAchievementRecordImpl(achievementId);
        }

        public static void AddEndlessModeRecord(EndlessModeRecord record)
        {
            AddEndlessModeRecordImpl?.Invoke(record);
        }

        public static bool CheckEndlessModeUnlocked()
        {
            // Throws NullReferenceException when CheckEndlessModeUnlockedImpl is unassigned,
            // rather than reporting locked.
            return CheckEndlessModeUnlockedImpl();
        }

        public static bool CheckHiddenFoodIsRecorded(string itemId)
        {
            // Like the other getters, this needs its delegate assigned before the first call.
            return CheckHiddenFoodIsRecordedImpl(itemId);
        }

        public static void DeleteEndlessModeRecord(int index)
        {
            // The index is passed on with no range check in this method.
            DeleteEndlessModeRecordImpl?.Invoke(index);
        }

        public static string GetHeadSetId()
        {
            return GetHeadSetIdImpl();
        }

        public static void RecordHiddenFood(string itemId)
        {
            RecordHiddenFoodImpl?.Invoke(itemId);
        }

        public static void ReplaceEndlessModeRecord(EndlessModeRecord newRecord, int targetIndex)
        {
            // Both values are passed on unchanged; this method checks no range on targetIndex.
            ReplaceEndlessModeRecordImpl?.Invoke(newRecord, targetIndex);
        }

        /// <summary>
        /// A Save made before SaveImpl is assigned does nothing and is not queued.
        /// </summary>
        public static void Save()
        {
            SaveImpl?.Invoke();
        }

        public static void SetHeadSetId(string newHeadSetId)
        {
            SetHeadSetIdImpl?.Invoke(newHeadSetId);
        }

        public static EndlessModeRecord[] GetAllEndlessModeRecord()
        {
            // Returns the delegate's array as it is; it throws if the delegate is unassigned.
            return GetAllEndlessModeRecordsImpl();
        }

        public static void UnlockEndlessMode()
        {
            UnlockEndlessModeImpl?.Invoke();
        }
    }
}
