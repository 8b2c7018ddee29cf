/*
 * Exposes the world's difficulty values (craft time, damage taken, regrowth, zombie spawn speed,
 * symptom ranges and more) as static getters, each of which just calls a matching delegate field.
 * Callers depend only on this class, not on the system holding the settings. No getter checks its
 * delegate for null, so any call made before that delegate is assigned throws
 * NullReferenceException; reads have to wait until the difficulty system has loaded.
 */
using System;
using UnityEngine;
using Undying.World;

namespace Undying
{
    /// <summary>
    /// Static facade over the world's difficulty settings; DifficultySystem assigns the *Impl delegates when it loads.
    /// </summary>
    public static class DifficultyService
    {
        public static Func<float> GetCodyStartSkillCountImpl;
        public static Func<float> GetCraftTimeScaleImpl;
        public static Func<DifficultyType> GetCurrentDifficultyImpl;
        public static Func<float> GetDamageTakenRateImpl;
        public static Func<float> GetGameDayRealTimeScaleImpl;
        /// <summary>
        /// Takes a difficulty and returns that preset's whole WorldSetting, unlike
        /// GetSettingOfCurrentWorldImpl, which returns the setting of the world in play.
        /// </summary>
        public static Func<DifficultyType, WorldSetting> GetPresetWorldSettingImpl;
        public static Func<float> GetResourceRegrowthSpeedScaleImpl;
        public static Func<SettingType, SettingItem> GetSettingItemImpl;
        public static Func<WorldSetting> GetSettingOfCurrentWorldImpl;
        /// <summary>
        /// Backs only the GetStackCountScale overload that takes a difficulty; the parameterless
        /// overload calls GetStackCountScaleImpl, so both delegates must be set.
        /// </summary>
        public static Func<DifficultyType, float> GetStackCountScaleByDifficultyTypeImpl;
        public static Func<float> GetStackCountScaleImpl;
        public static Func<float> GetSymptomDurationScaleImpl;
        public static Func<Vector2Int> GetSymptomLevelRangeImpl;
        public static Func<float> GetToughValueScaleImpl;
        public static Func<float> GetZombieGenerateSpeedScaleImpl;

        public static float GetCraftTimeScale()
        {
            return GetCraftTimeScaleImpl();
        }

        public static DifficultyType GetCurrentDifficulty()
        {
            return GetCurrentDifficultyImpl();
        }

        public static float GetDamageTakenRate()
        {
            return GetDamageTakenRateImpl();
        }

        public static WorldSetting GetPresetWorldSetting(DifficultyType difficultyType)
        {
            return GetPresetWorldSettingImpl(difficultyType);
        }

        public static float GetResourceRegrowthSpeedScale()
        {
            return GetResourceRegrowthSpeedScaleImpl();
        }

        public static SettingItem GetSettingItem(SettingType type)
        {
            return GetSettingItemImpl(type);
        }

        public static WorldSetting GetSettingOfCurrentWorld()
        {
            return GetSettingOfCurrentWorldImpl();
        }

        public static float GetStackCountScale()
        {
            return GetStackCountScaleImpl();
        }

        /// <summary>
        /// The stack count scale of the given difficulty.
        /// </summary>
        public static float GetStackCountScale(DifficultyType difficultyType)
        {
            // Forwards the given difficulty unchanged, so a caller can ask about a preset other
            // than the current one.
            return GetStackCountScaleByDifficultyTypeImpl(difficultyType);
        }

        public static float GetSymptomDurationScale()
        {
            return GetSymptomDurationScaleImpl();
        }

        public static Vector2Int GetSymptomLevelRange()
        {
            return GetSymptomLevelRangeImpl();
        }

        public static float GetToughValueScale()
        {
            return GetToughValueScaleImpl();
        }

        public static float GetZombieGenerateSpeedScale()
        {
            return GetZombieGenerateSpeedScaleImpl();
        }

        /// <summary>
        /// How many real minutes a game day lasts, relative to the game setting.
        /// </summary>
        public static float GetDayRealTimeScale()
        {
            // Calls GetGameDayRealTimeScaleImpl; the wrapper's name drops the Game part, so trace
            // it by that delegate.
            return GetGameDayRealTimeScaleImpl();
        }
    }
}
